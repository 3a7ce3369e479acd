/*
 * Shows the user's saved flights from the local database in a list. From there the user can open a
 * flight's details, add a flight by number through a floating-button menu, refresh the flights
 * that haven't arrived from the service, or enter a delete mode with per-row and bulk selection.
 * Added, deleted and refreshed flights are written to the database, and ReloadFlightsList then
 * rebuilds the adapter from it. The options menu is captured in OnPrepareOptionsMenu and is later
 * changed directly by the delete, add and refresh paths. Child screens hand data back through
 * static members, which OnActivityResult reads according to the request code.
 */
namespace Elvevik
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Content.Res;
    using Android.Graphics.Drawables;
    using Android.OS;
    using Android.Runtime;
    using Android.Support.Design.Widget;
    using Android.Support.V7.App;
    using Android.Views;
    using Android.Widget;
    using Elvevik.Utility;

    /// <summary>
    /// Displays the list of flights saved by the user
    /// </summary>
    [Activity(Label = "My Flights", Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class MyFlightsActivity : ElvevikActivity, AdapterView.IOnItemClickListener
    {
        /// <summary>
        /// Starts empty in InitializeView and is refilled from the database on every
        /// ReloadFlightsList; clicks, menu visibility and the sticky header all read from it.
        /// </summary>
        private FlightInfosAdapter _adapter;
        /// <summary>
        /// Set by OnPrepareOptionsMenu; ToggleDeleteMode, DeleteSelectedFlights and the add-flight
        /// result dereference it, so they rely on the menu having been prepared first.
        /// </summary>
        private IMenu _menu;
        /// <summary>
        /// While true, row clicks toggle selection instead of opening details, and the title bar
        /// with the select checkboxes is shown.
        /// </summary>
        private bool _deleteMode;
        private FabMenuManager _fabMenuManager;
        /// <summary>
        /// DateTime.MinValue means there is nothing to report; the elapsed-time loop then shows no
        /// "Updated" text.
        /// </summary>
        private DateTime _lastRefresh;
        /// <summary>
        /// The number of flights the last refresh sent, which its result is compared with.
        /// </summary>
        private int _refreshFlightCount;

        private RelativeLayout _layoutRoot;
        private LinearLayout _layoutTitleBar;
        private CheckBox _chkSelectAll;
        private CheckBox _chkSelectArrived;
        private TextView _lblStickyHeader;
        private ListView _listViewFlights;
        private TextView _lblLastUpdated;
        private TextView _lblNoFlights;
        private FrameLayout _frameLayout;
        private FloatingActionButton _fabAddFlight;
        private FloatingActionButton _fabAddFlightByFlightNumber;
        private TextView _lblAddFlightByFlightNumber;
        private FloatingActionButton _fabAddFlightSearchFlightNumber;
        private TextView _lblAddFlightSearchFlightNumber;
        private FloatingActionButton _fabDeleteFlights;

        /// <summary>
        /// SetContentView must run before InitializeView, because every FindViewById there needs
        /// the inflated layout.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.SupportActionBar.SetBackgroundDrawable(new ColorDrawable(ElvevikApp.BackgroundColor));
            this.SetContentView(Resource.Layout.MyFlights);
            this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            this.SupportActionBar.SetDisplayShowHomeEnabled(true);

            InitializeTTS();
            InitializeView();
        }

        /// <summary>
        /// The FAB menu manager is created only on the first resume, after InitializeView has found
        /// the buttons, so later resumes don't subscribe OnFabClicked twice.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            if (_fabMenuManager == null)
            {
                _fabMenuManager = new FabMenuManager(_fabAddFlight, _frameLayout);
                _fabMenuManager.AddMenuFab(_fabAddFlightByFlightNumber, _lblAddFlightByFlightNumber);
                _fabMenuManager.AddMenuFab(_fabAddFlightSearchFlightNumber, _lblAddFlightSearchFlightNumber);
                _fabMenuManager.OnFabClicked += _fabMenuManager_OnFabClicked;
            }
        }

        /// <summary>
        /// Items are inflated and their visibility set only while the menu is empty, so this block
        /// runs once; later visibility changes go through _menu elsewhere.
        /// </summary>
        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            _menu = menu;

            if (menu.Size() == 0)
            {
                this.MenuInflater.Inflate(Resource.Menu.MyFlights, menu);
                menu.FindItem(Resource.Id.delete).SetVisible(_adapter.Count > 0);
                menu.FindItem(Resource.Id.refresh).SetVisible(!_deleteMode && _adapter.GetNonArrivedFlights().Any());
            }

            return true;
        }

        /// <summary>
        /// Home returns at once; delete and refresh run their action and then still fall through to
        /// the base handler.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    return true;

                case Resource.Id.delete:
                    ToggleDeleteMode();
                    break;

                case Resource.Id.refresh:
                    RefreshFlights();
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Back leaves delete mode first, then closes an open FAB menu, and finishes the activity
        /// only when neither is active.
        /// </summary>
        public override void OnBackPressed()
        {
            if (_deleteMode)
                ToggleDeleteMode();
            else if (_fabMenuManager.IsFabMenuOpen)
                _fabMenuManager.CloseFabMenu();
            else
                this.Finish();
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            switch (requestCode)
            {
                // The details screen gets a clone of the flight; if that flight is still saved it
                // is written back, otherwise it is dropped from the adapter, and the list is then
                // reloaded from the database either way.
                case ElvevikRequestCodes.FlightDetails:
                    if (ElvevikApp.Database.IsFlightInMyFlights(FlightDetailsActivity.ReturnedFlightDetails))
                    {
                        ElvevikApp.Database.UpdateMyFlight(FlightDetailsActivity.ReturnedFlightDetails);
                        _adapter.UpdateFlight(FlightDetailsActivity.ReturnedFlightDetails);
                    }
                    else
                    {
                        _adapter.RemoveFlight(FlightDetailsActivity.ReturnedFlightDetails);
                    }

                    ReloadFlightsList();

                    if (ElvevikApp.AirportStack.Any())
                        GoToAirportInfoActivity();
                    break;

                // Returning from the airport screen opens it again while AirportStack holds
                // entries, so those screens follow one another until the stack is empty.
                case ElvevikRequestCodes.AirportInfo:
                    if (ElvevikApp.AirportStack.Any())
                        GoToAirportInfoActivity();
                    break;

                case ElvevikRequestCodes.AddFlightByFlightNumber:
                    // The add screen hands back the chosen flight, or null when none was picked.
                    if (AddFlightByFlightNumberActivity.Flight != null)
                    {
                        ElvevikApp.Database.AddMyFlight(AddFlightByFlightNumberActivity.Flight);
                        ReloadFlightsList();
                        // OnPrepareOptionsMenu set these only on first inflation, so the new
                        // flight's effect on the delete and refresh items is applied here.
                        _menu.FindItem(Resource.Id.delete).SetVisible(!_deleteMode && _adapter.Count > 0);
                        _menu.FindItem(Resource.Id.refresh).SetVisible(!_deleteMode && _adapter.GetNonArrivedFlights().Any());
                    }
                    break;
            }
        }

        /// <summary>
        /// Only rows whose BehavesAs is FlightInfo respond; other rows, such as date separators,
        /// are ignored.
        /// </summary>
        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            FlightInfoViewModel viewModel = (FlightInfoViewModel)_adapter.GetItemAt(position);
            if (viewModel.BehavesAs != FlightInfoViewModel.Behavior.FlightInfo)
                return;

            FlightInfo flight = viewModel.FlightInfo;

            // In delete mode the tap flips the flight's selection and redraws just that row, then
            // re-syncs both checkboxes so they show whether every flight, and every arrived
            // flight, is selected.
            if (_deleteMode)
            {
                flight.SelectedForDeletion = !flight.SelectedForDeletion;
                ((MyFlightListViewItemControl)view).Update(viewModel, this.FilesDir.Path);
                _chkSelectAll.Checked = _adapter.AreAllSelectedForDeletion();
                _chkSelectArrived.Checked = _adapter.AreAllArrivedSelectedForDeletion();
                return;
            }

            // The details screen opens only after the airline logo lookup completes; the progress
            // bar stays on until then.
            IElvevikService svc = new ElvevikService(this.FilesDir.Path);
            svc.GetAirlineLogoCompleted += (sender, e) =>
            {
                ShowProgressBar(false);

                Intent intent = new Intent(this, typeof(FlightDetailsActivity));
                FlightDetailsActivity.InitializeForStarting(e.Result, new AirportFlight(flight), flight.Clone());
                this.StartActivityForResult(intent, ElvevikRequestCodes.FlightDetails);
                this.OverridePendingTransition(Resource.Animation.fadein, Resource.Animation.fadeout);
            };

            ShowProgressBar(true);
            svc.GetAirlineLogo(flight.Logo);
        }
        
        private void _fabDeleteFlights_Click(object sender, EventArgs e)
        {
            DeleteSelectedFlights();
        }

        /// <summary>
        /// Selecting or clearing all can change whether all arrived flights are selected, so the
        /// other checkbox is recomputed.
        /// </summary>
        private void _chkSelectAll_Click(object sender, EventArgs e)
        {
            _adapter.SelectAll(_chkSelectAll.Checked);
            _chkSelectArrived.Checked = _adapter.AreAllArrivedSelectedForDeletion();
        }

        /// <summary>
        /// Selecting the arrived flights selects everything only when every flight has arrived, so
        /// the all checkbox is recomputed.
        /// </summary>
        private void _chkSelectArrived_Click(object sender, EventArgs e)
        {
            _adapter.SelectArrived(_chkSelectArrived.Checked);
            _chkSelectAll.Checked = _adapter.AreAllSelectedForDeletion();
        }

        /// <summary>
        /// Only the by-flight-number button is handled here; a click on the search button starts
        /// nothing in this method.
        /// </summary>
        private void _fabMenuManager_OnFabClicked(object sender, FloatingActionButton e)
        {
            if (e == _fabAddFlightByFlightNumber)
            {
                Intent intent = new Intent(this, typeof(AddFlightByFlightNumberActivity));
                this.StartActivityForResult(intent, ElvevikRequestCodes.AddFlightByFlightNumber);
                this.OverridePendingTransition(Resource.Animation.fadein, Resource.Animation.fadeout);
            }
        }

        private void Svc_GetFlightUpdatedInfosCompleted(object sender, ElvevikServiceResponse<List<FlightInfo>> e)
        {
            // The time is recorded and the busy counter released before the success check, so a
            // failed refresh also resets "Updated" and frees RefreshFlights.
            _lastRefresh = DateTime.Now;
            _busyLevel--;
            ShowProgressBar(false);
            HideStatusMessage();
            ((IElvevikService)sender).GetFlightUpdatedInfosCompleted -= Svc_GetFlightUpdatedInfosCompleted;

            // On failure the service's error text is shown and the list is left unchanged.
            if (!e.Success || !string.IsNullOrEmpty(e.Error))
            {
                ShowStatusMessage(StatusMessageType.Warning, e.Error);
                return;
            }

            // Fewer results than flights sent: zero results reads "these flights", a partial
            // result reads "some flights". The warning is shown but the returned flights are still
            // applied.
            if (e.Result.Count < _refreshFlightCount)
            {
                string msg = $"Sorry, information about {(e.Result.Count == 0 ? "these" : "some")} flights isn't available.";
                ShowStatusMessage(StatusMessageType.Warning, msg);
            }
            
            // Each returned flight updates both the adapter and the database, and the list is then
            // rebuilt from the database. For example, with 5 flights sent and 3 returned, the
            // "some flights" warning shows and those 3 are still applied.
            if (e.Result.Any())
            {
                foreach (FlightInfo flight in e.Result)
                {
                    _adapter.UpdateFlight(flight);
                    ElvevikApp.Database.UpdateMyFlight(flight);
                }

                ReloadFlightsList();
            }
        }
        
        private void InitializeView()
        {
            _layoutRoot = FindViewById<RelativeLayout>(Resource.Id.layoutRoot);
            // Enabling Changing transitions animates size changes, such as the title bar appearing
            // when delete mode starts.
            _layoutRoot.LayoutTransition.EnableTransitionType(Android.Animation.LayoutTransitionType.Changing);
            
            _layoutTitleBar = FindViewById<LinearLayout>(Resource.Id.layoutTitleBar);
            var layoutTransition = new Android.Animation.LayoutTransition();
            layoutTransition.EnableTransitionType(Android.Animation.LayoutTransitionType.Changing);
            _layoutTitleBar.LayoutTransition = layoutTransition;

            _chkSelectAll = FindViewById<CheckBox>(Resource.Id.chkSelectAll);
            _chkSelectAll.Click += _chkSelectAll_Click;

            _chkSelectArrived = FindViewById<CheckBox>(Resource.Id.chkSelectArrived);
            _chkSelectArrived.Click += _chkSelectArrived_Click;

            _lblStickyHeader = FindViewById<TextView>(Resource.Id.lblStickyHeader);
            
            // The adapter starts empty; the ReloadFlightsList call at the end of this method fills
            // it from the database.
            _adapter = new FlightInfosAdapter(this, new List<FlightInfo>());
            _listViewFlights = FindViewById<ListView>(Resource.Id.listViewFlights);
            _listViewFlights.Adapter = _adapter;
            _listViewFlights.OnItemClickListener = this;

            _lblLastUpdated = FindViewById<TextView>(Resource.Id.lblLastUpdated);
            _lblNoFlights = FindViewById<TextView>(Resource.Id.lblNoFlights);
            _frameLayout = FindViewById<FrameLayout>(Resource.Id.frameLayout);
            _frameLayout = FindViewById<FrameLayout>(Resource.Id.frameLayout);
            _fabAddFlight = FindViewById<FloatingActionButton>(Resource.Id.fabAddFlight);
            _fabAddFlight.BackgroundTintList = ColorStateList.ValueOf(ElvevikApp.BackgroundColor);

            _fabAddFlightByFlightNumber = FindViewById<FloatingActionButton>(Resource.Id.fabAddFlightByFlightNumber);
            _fabAddFlightByFlightNumber.BackgroundTintList = ColorStateList.ValueOf(ElvevikApp.BackgroundColor);
            _lblAddFlightByFlightNumber = FindViewById<TextView>(Resource.Id.lblAddFlightByFlightNumber);

            _fabAddFlightSearchFlightNumber = FindViewById<FloatingActionButton>(Resource.Id.fabAddFlightSearchFlightNumber);
            _fabAddFlightSearchFlightNumber.BackgroundTintList = ColorStateList.ValueOf(ElvevikApp.BackgroundColor);
            _lblAddFlightSearchFlightNumber = FindViewById<TextView>(Resource.Id.lblAddFlightSearchFlightNumber);

            _fabDeleteFlights = FindViewById<FloatingActionButton>(Resource.Id.fabDeleteFlights);
            _fabDeleteFlights.BackgroundTintList = ColorStateList.ValueOf(ElvevikApp.BackgroundColor);
            _fabDeleteFlights.Click += _fabDeleteFlights_Click;

            // The two loops are started once and stop when the activity finishes; they run on the UI
            // thread.
            ReloadFlightsList();
            CheckLastRefreshElapsedTime();
            CheckStickyHeaderVisibility();
        }

        /// <summary>
        /// If the FAB menu is open it is closed before the mode flips, so the add buttons and the
        /// delete button are never shown together.
        /// </summary>
        private void ToggleDeleteMode()
        {
            // if delete is clicked, close the fab menu
            if (_fabMenuManager.IsFabMenuOpen)
                _fabMenuManager.CloseFabMenu();

            _deleteMode = !_deleteMode;

            SupportActionBar.Title = _deleteMode ? "Delete" : "My Flights";
            SupportActionBar.SetDisplayHomeAsUpEnabled(!_deleteMode);
            SupportActionBar.SetDisplayShowHomeEnabled(!_deleteMode);

            _fabAddFlight.Visibility = _deleteMode ? ViewStates.Invisible : ViewStates.Visible;
            _fabDeleteFlights.Visibility = !_deleteMode ? ViewStates.Invisible : ViewStates.Visible;

            _adapter.AllowDeletion(_deleteMode);
            // The adapter is attached again after AllowDeletion, so the list rebuilds its rows in
            // the new mode.
            _listViewFlights.Adapter = _adapter;
            _listViewFlights.OnItemClickListener = this;

            _chkSelectAll.Checked = false;
            _chkSelectArrived.Checked = false;
            // Both checkboxes start cleared in each mode. The "arrived" checkbox is removed from
            // the layout (Gone) when no flight has arrived.
            _chkSelectArrived.Visibility = _adapter.GetArrivedFlights().Count() > 0 ? ViewStates.Visible : ViewStates.Gone;
            _layoutTitleBar.Visibility = _deleteMode ? ViewStates.Visible : ViewStates.Gone;

            // The delete item hides while deleting, and refresh is offered only outside delete
            // mode and only when some flight hasn't arrived.
            _menu.FindItem(Resource.Id.delete).SetVisible(!_deleteMode);
            _menu.FindItem(Resource.Id.refresh).SetVisible(!_deleteMode && _adapter.GetNonArrivedFlights().Any());

            DisplayHelpLegends();
        }

        /// <summary>
        /// Selected flights are deleted from the database first, then delete mode is left and the
        /// list reloaded. The delete item stays visible only if flights remain.
        /// </summary>
        private void DeleteSelectedFlights()
        {
            ElvevikApp.Database.DeleteMyFlights(_adapter.GetSelectedFlights());
            ToggleDeleteMode();
            ReloadFlightsList();

            _menu.FindItem(Resource.Id.delete).SetVisible(!_deleteMode && _adapter.Count > 0);
            _menu.FindItem(Resource.Id.refresh).SetVisible(!_deleteMode && _adapter.GetNonArrivedFlights().Any());
        }

        /// <summary>
        /// The database is the source for the list, so any database change must be followed by this
        /// call for the list to show it.
        /// </summary>
        private void ReloadFlightsList()
        {
            _adapter.ReplaceContents(ElvevikApp.Database.GetMyFlights());
            _adapter.NotifyDataSetChanged();

            DisplayHelpLegends();
            StopRefreshingElapsedTimeIfNoPendingFlightsExist();
        }

        /// <summary>
        /// The "no flights" label is hidden in delete mode even when the list is empty; the list
        /// itself is shown only when it has rows.
        /// </summary>
        private void DisplayHelpLegends()
        {
            int flightCount = _adapter.Count;
            _lblNoFlights.Visibility = !_deleteMode && flightCount == 0 ? ViewStates.Visible : ViewStates.Invisible;
            _listViewFlights.Visibility = flightCount > 0 ? ViewStates.Visible : ViewStates.Invisible;
        }

        /// <summary>
        /// While a request is running (_busyLevel not zero), the user gets a toast and a spoken
        /// message and no new request is sent.
        /// </summary>
        private void RefreshFlights()
        {
            string msg = null;

            if (_busyLevel != 0)
            {
                msg = "Hang on - I'm busy!";
                Toast.MakeText(this, msg, ToastLength.Short).Show();
                Say(msg, "English");
            }
            else
            {
                _busyLevel += 1;
                ShowProgressBar(true);
                ShowStatusMessage(StatusMessageType.Informational, "Updating flight information...");

                // Arrived flights are not sent, so the result is compared with the flights sent.
                IEnumerable<FlightInfo> flights = _adapter.GetNonArrivedFlights();
                // This count is stored before the request goes out so the completion handler can
                // tell whether fewer flights came back.
                _refreshFlightCount = flights.Count();
                IElvevikService svc = new ElvevikService(this.FilesDir.Path);
                svc.GetFlightUpdatedInfosCompleted += Svc_GetFlightUpdatedInfosCompleted;
                svc.GetFlightUpdatedInfos(flights);

                // The "arrived" checkbox visibility is recomputed here because the current set of
                // arrived flights may have changed.
                _chkSelectArrived.Visibility = _adapter.GetArrivedFlights().Count() > 0 ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>
        /// Refresh the time elapsed since last flight data refresh.
        /// </summary>
        private async void CheckLastRefreshElapsedTime()
        {
            // Every 500 ms the label is rewritten only when its text would change.
            while (!IsFinishing)
            {
                await Task.Delay(500);

                if (_lastRefresh > DateTime.MinValue)
                {
                    string msg = $"Updated {_lastRefresh.GetTimeDifferenceDescription(DateTime.Now)}";
                    if (_lblLastUpdated.Text != msg)
                        _lblLastUpdated.Text = msg;
                }
                else
                {
                    // With no refresh to report, the label is cleared only when the list is empty;
                    // otherwise its current text is kept.
                    if (_adapter.Count == 0 && _lblLastUpdated.Text != string.Empty)
                        _lblLastUpdated.Text = string.Empty;
                }

                // The label is made visible whenever it has text; this loop never hides it.
                if (!string.IsNullOrEmpty(_lblLastUpdated.Text))
                    _lblLastUpdated.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// When every saved flight has arrived, or none are saved, there is nothing left to
        /// refresh, so the "Updated" timestamp and label are cleared.
        /// </summary>
        private void StopRefreshingElapsedTimeIfNoPendingFlightsExist()
        {
            if (!_adapter.GetNonArrivedFlights().Any())
            {
                _lastRefresh = DateTime.MinValue;
                _lblLastUpdated.Text = string.Empty;
            }
        }

        /// <summary>
        /// Every 50 ms this sets the sticky header to the date of the first visible row.
        /// </summary>
        private async void CheckStickyHeaderVisibility()
        {
            while (!IsFinishing)
            {
                await Task.Delay(50);

                // Skipped while the adapter holds no flights; a position of -1 means no row is
                // visible yet.
                if (_adapter.FlightCount == 0)
                {
                    _lblStickyHeader.Visibility = ViewStates.Gone;
                    continue;
                }

                int firstVisiblePosition = _listViewFlights.FirstVisiblePosition;
                if (firstVisiblePosition == -1)
                    continue;

                DateTime? date = null;

                // Any exception while reading the row is swallowed, leaving date null; the header
                // then stays visible with empty text.
                try
                {
                    FlightInfoViewModel viewModel = (FlightInfoViewModel)_adapter[firstVisiblePosition];
                    if (viewModel.BehavesAs == FlightInfoViewModel.Behavior.FlightInfo)
                    {
                        FlightSortBy sortBy = FlightSortBy.DepartureTime;
                        bool ascending = true;
                        _adapter.GetSortMode(out sortBy, out ascending);

                        // Flight rows use the effective arrival time when the adapter is sorted by
                        // arrival, and the effective departure time otherwise; separator rows use
                        // their own date.
                        date = sortBy == FlightSortBy.ArrivalTime ? viewModel.FlightInfo.ArrivalTime.Effective : viewModel.FlightInfo.DepartureTime.Effective;
                    }
                    else
                    {
                        date = viewModel.SeparatorDate;
                    }
                }
                catch
                {
                    // do nothing
                }

                // The date is shown as short weekday, day number and short month name.
                _lblStickyHeader.Visibility = ViewStates.Visible;
                _lblStickyHeader.Text = date.HasValue ? date.Value.ToString("ddd d MMM") : string.Empty;
            }
        }

        /// <summary>
        /// Started for a result, so returning lands in the AirportInfo case of OnActivityResult,
        /// which can open this screen again.
        /// </summary>
        private void GoToAirportInfoActivity()
        {
            Intent intent = new Intent(this, typeof(AirportInfoActivity));
            this.StartActivityForResult(intent, ElvevikRequestCodes.AirportInfo);
            this.OverridePendingTransition(Resource.Animation.fadein, Resource.Animation.fadeout);
        }
    }
}
