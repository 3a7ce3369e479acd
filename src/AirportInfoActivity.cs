/*
 * Shows one airport, taken from the top of ElvevikApp.AirportStack, behind a bottom bar with
 * arrivals, departures and a map tab that holds details, weather, flight statistics, rating and
 * image. Setup calls the service's Pause(10, 0); its completion fills the details control, starts
 * the sticky date header poll and loads the first page of flights. Flights are paged in both
 * directions: newer requests use page numbers 1, 2, 3…, older ones -1, -2…, and the completion
 * handler appends or prepends them. Every fetch except the logo lookup shares the _busyLevel
 * guard, so a second request is refused while one is pending. Rating and image are fetched once,
 * on the first visit to the map tab, rating first.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elvevik
{
  [Activity(Label = "", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden)]
  internal class AirportInfoActivity : ElvevikActivity, BottomNavigationView.IOnNavigationItemSelectedListener, AdapterView.IOnItemClickListener
  {
    private Airport _airport;
    /// <summary>
    /// Holds the menu id of the visible bottom tab; starts on arrivals.
    /// </summary>
    private int _currentView = Resource.Id.navarrivaltab;
    private AirportFlightsAdapter _arrivalsAdapter;
    private AirportFlightsAdapter _departuresAdapter;
    /// <summary>
    /// Page counters: the older one counts down from 0 and the newer one up from 0, and
    /// RefreshFlights resets both.
    /// </summary>
    private int _olderPagesFetched;
    private int _newerPagesFetched;
    /// <summary>
    /// Remembers that the user opened search, so the box reappears when leaving the map tab even
    /// though it was hidden there.
    /// </summary>
    private bool _searchCtrlShown;
    /// <summary>
    /// Captured only when the options menu is first inflated; tab switching uses it to hide the
    /// search item on the map tab.
    /// </summary>
    private IMenu _menu;

    // Expensive, retrieved on demand
    private AirportRating _airportRating;
    /// <summary>
    /// Null means not yet fetched; once set, GetAirportImage returns at once, as GetRating does for
    /// _airportRating.
    /// </summary>
    private byte[] _airportImage;

    // UI controls
    private AirportDetailsControl _detailsCtrl;
    private ClearableEditControl _searchCtrl;
    private TextView _lblStickyHeader;
    private TextView _lblGetEarlierFlights;
    private TextView _lblGetLaterFlights;
    private ListView _listViewArrivals;
    private ListView _listViewDepartures;
    private TextView _lblNoFlights;
    private ScrollView _scrollviewInfo;
    private BottomNavigationView _navBar;
    private AirportFlightStatisticsControl _flightStatsCtrl;
    private AirportWeatherControl _weatherCtrl;
    private AirportRatingControl _ratingCtrl;
    private AirportImageControl _imgCtrl;

    protected override void OnCreate(Android.OS.Bundle bundle)
    {
      base.OnCreate(bundle);
      SupportActionBar.SetBackgroundDrawable(new ColorDrawable(ElvevikApp.BackgroundColor));
      SetContentView(Resource.Layout.AirportInfo);
      InitializeTTS();
      SupportActionBar.SetDisplayHomeAsUpEnabled(true);
      SupportActionBar.SetDisplayShowHomeEnabled(true);

      // The airport to show is the top of the shared stack; popping it here removes it, so each
      // start of this activity consumes one entry.
      _airport = ElvevikApp.AirportStack.Pop();

      InitializeView();
    }

    public override bool OnPrepareOptionsMenu(IMenu menu)
    {
      // Inflates only on the first call, so repeated OnPrepareOptionsMenu calls don't add
      // duplicate items.
      if (menu.Size() == 0)
      {
        MenuInflater.Inflate(Resource.Menu.airportinfoactivitymenu, menu);
        _menu = menu;
      }

      return true;
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
      switch (item.ItemId)
      {
        case Android.Resource.Id.Home:
          OnBackPressed();
          return true;

        case Resource.Id.refresh:
          RefreshFlights();
          return true;

        case Resource.Id.search:
          // Search has no meaning on the map tab, so the item is swallowed there.
          if (_currentView == Resource.Id.navmap)
            return true;
          // Toggles the box; hiding also clears its text.
          if (_searchCtrlShown)
          {
            _searchCtrl.Clear();
            _searchCtrl.Visibility = ViewStates.Gone;
            _searchCtrlShown = false;
          }
          else
          {
            _searchCtrlShown = true;
            _searchCtrl.Visibility = ViewStates.Visible;
            _searchCtrl.Activate();
          }
          return true;
      }

      return base.OnOptionsItemSelected(item);
    }

    public override void OnBackPressed()
    {
      // If the search box is showing...
      if (_searchCtrl.Visibility == ViewStates.Visible)
      {
        // While the box is visible, back only clears the search and stays here; this screen closes
        // only once the box is no longer visible.
        _searchCtrl.Clear();
        return;
      }

      Intent intent = new Intent();
      SetResult(Android.App.Result.Ok, intent);
      Finish();
    }

    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data)
    {
      base.OnActivityResult(requestCode, resultCode, data);

      // After flight details return, the top of the stack decides: the same airport is popped so
      // the user doesn't bounce between two copies of it; a different one makes this activity
      // close.
      if (requestCode == ElvevikRequestCodes.FlightDetails && ElvevikApp.AirportStack.Any())
      {
        // Next back entry in stack?
        Airport nextAirport = ElvevikApp.AirportStack.Peek();

        if (nextAirport != null)
        {
          // If this is the same airport as the current one, pop it off the stack so we don't go forwards and backwards between the same airport
          if (nextAirport.Code == _airport.Code)
            ElvevikApp.AirportStack.Pop();
          else
            OnBackPressed();
        }
      }
    }

    bool BottomNavigationView.IOnNavigationItemSelectedListener.OnNavigationItemSelected(IMenuItem item)
    {
      // Each switch hides the keyboard, shows only the matching list, refreshes tab titles and the
      // no-flights legend, and on the map tab triggers the cached rating fetch.
      _currentView = item.ItemId;
      HideKeyboard();

      _menu.FindItem(Resource.Id.search).SetVisible(_currentView != Resource.Id.navmap);
      _listViewArrivals.Visibility = _currentView == Resource.Id.navarrivaltab ? ViewStates.Visible : ViewStates.Gone;
      _listViewDepartures.Visibility = _currentView == Resource.Id.navdeparturetab ? ViewStates.Visible : ViewStates.Gone;
      UpdateTotal();
      ShowOrHideNoFlightsLegend();

      if (_currentView == Resource.Id.navmap)
      {
        // The box is hidden on the map tab without clearing _searchCtrlShown, so returning to a
        // list tab shows it again.
        _searchCtrl.Visibility = ViewStates.Gone;
      }
      else if (_searchCtrlShown)
      {
        _searchCtrl.Visibility = ViewStates.Visible;
      }

      _scrollviewInfo.Visibility = _currentView == Resource.Id.navmap ? ViewStates.Visible : ViewStates.Gone;

      if (_currentView == Resource.Id.navmap)
      {
        GetRating();
      }

      return true;
    }

    public void OnItemClick(AdapterView parent, View view, int position, long id)
    {
      HideKeyboard();

      // On a list item
      if (_currentView == Resource.Id.navarrivaltab || _currentView == Resource.Id.navdeparturetab)
      {
        AirportFlightsAdapter adapter = _currentView == Resource.Id.navarrivaltab ? _arrivalsAdapter : _departuresAdapter;
        // Rows in either adapter can be flights or button-like rows that load earlier or later
        // pages; BehavesAs picks the action, and other kinds, such as date separators, are
        // ignored.
        AirportFlight item = (AirportFlight)adapter[position];

        switch (item.BehavesAs)
        {
          case AirportFlight.Behavior.GetEarlierFlightsButton:
            GetOlderFlights();
            break;

          case AirportFlight.Behavior.GetLaterFlightsButton:
            GetNewerFlights();
            break;

          case AirportFlight.Behavior.FlightInfo:
            adapter.SelectFlight(item);
            // The airline logo is fetched first; the details activity starts only in the
            // completion callback, with the logo result and the tapped flight passed through
            // InitializeForStarting.
            IElvevikService service = new ElvevikService(this.FilesDir.Path);
            service.GetAirlineLogoCompleted += (sender, e) =>
            {
              ShowProgressBar(false);
              Intent intent = new Intent(this, typeof(FlightDetailsActivity));
              FlightDetailsActivity.InitializeForStarting(e.Result, item);
              StartActivityForResult(intent, ElvevikRequestCodes.FlightDetails);
              OverridePendingTransition(Resource.Animation.slide_up, Resource.Animation.fadeout);
            };
            ShowProgressBar(true);
            service.GetAirlineLogo(item.Logo);
            break;
        }
      }
    }

    private void _searchCtrl_OnTextChanged(object sender, string text)
    {
      // Both adapters get the same filter, so switching tabs keeps the search in force; tab titles
      // are recounted afterwards.
      _arrivalsAdapter.ApplyFilter(text);
      _departuresAdapter.ApplyFilter(text);
      UpdateTotal();
    }

    private void _searchCtrl_OnDismissed(object sender, object eventArgs)
    {
      // An empty filter restores every row in both lists.
      _arrivalsAdapter.ApplyFilter(string.Empty);
      _departuresAdapter.ApplyFilter(string.Empty);
      UpdateTotal();
      _searchCtrl.Visibility = ViewStates.Gone;
      _searchCtrlShown = false;
    }

    private void _lblGetEarlierFlights_Click(object sender, EventArgs e)
    {
      GetOlderFlights();
    }

    private void _lblGetLaterFlights_Click(object sender, EventArgs e)
    {
      GetNewerFlights();
    }

    private void InitializeView()
    {
      Title = _airport.Code;
      SupportActionBar.Subtitle = _airport.Name;

      _searchCtrl = FindViewById<ClearableEditControl>(Resource.Id.searchControl);
      _searchCtrl.Hint = "Search flights";
      _searchCtrl.OnTextChanged += _searchCtrl_OnTextChanged;
      _searchCtrl.OnDismissed += _searchCtrl_OnDismissed;
      
      _arrivalsAdapter = new AirportFlightsAdapter(this, new List<AirportFlight>());
      _listViewArrivals = FindViewById<ListView>(Resource.Id.listViewAirportArrivals);
      _listViewArrivals.Adapter = _arrivalsAdapter;
      _listViewArrivals.OnItemClickListener = this;
      _departuresAdapter = new AirportFlightsAdapter(this, new List<AirportFlight>());
      _listViewDepartures = FindViewById<ListView>(Resource.Id.listViewAirportDepartures);
      _listViewDepartures.Adapter = _departuresAdapter;
      _listViewDepartures.OnItemClickListener = this;

      _navBar = FindViewById<BottomNavigationView>(Resource.Id.bottomNavigationBarAirport);
      _navBar.InflateMenu(Resource.Menu.airportinfoactivitytabs);
      _navBar.SetOnNavigationItemSelectedListener(this);

      // Paired by index with the states below: white for enabled but unchecked items, orange for
      // the checked one. A negated attribute id means the state must be absent.
      var colors = new[]
      {
        (int)Color.White, (int)Color.Orange
      };

      int[][] states = new int[][]
      {
        new int[] { Android.Resource.Attribute.StateEnabled, -Android.Resource.Attribute.StateChecked },
        new int[] { Android.Resource.Attribute.StateEnabled, Android.Resource.Attribute.StateChecked }
      };

      _navBar.ItemTextColor = new Android.Content.Res.ColorStateList(states, colors);
      _navBar.ItemIconTintList = new Android.Content.Res.ColorStateList(states, colors);

      _lblGetEarlierFlights = FindViewById<TextView>(Resource.Id.labelGetEarlierFlights);
      _lblGetEarlierFlights.Click += _lblGetEarlierFlights_Click;
      _lblGetLaterFlights = FindViewById<TextView>(Resource.Id.labelGetLaterFlights);
      _lblGetLaterFlights.Click += _lblGetLaterFlights_Click;

      _lblStickyHeader = FindViewById<TextView>(Resource.Id.textViewStickyHeader);
      _lblNoFlights = FindViewById<TextView>(Resource.Id.labelNoFlightsFound);
      _scrollviewInfo = FindViewById<ScrollView>(Resource.Id.scrollViewAirportInfo);
      _flightStatsCtrl = FindViewById<AirportFlightStatisticsControl>(Resource.Id.airportFlightStats);
      _weatherCtrl = FindViewById<AirportWeatherControl>(Resource.Id.airportWeather);
      _ratingCtrl = FindViewById<AirportRatingControl>(Resource.Id.airportRating);
      _imgCtrl = FindViewById<AirportImageControl>(Resource.Id.airportImage);

      // Adapters are empty here, so the tabs read plain "Arrivals" and "Departures" until data
      // arrives.
      UpdateTotal();

      // Flights are not requested here; Svc_OnPauseCompleted does that after the pause returns.
      IElvevikService service = new ElvevikService(this.FilesDir.Path);
      service.OnPauseCompleted += Svc_OnPauseCompleted;
      service.Pause(10, 0);
    }

    /// <summary>
    /// Resetting both counters makes the next request page 1, which the completion handler treats
    /// as a fresh load and empties both lists.
    /// </summary>
    private void RefreshFlights()
    {
      _olderPagesFetched = 0;
      _newerPagesFetched = 0;
      GetNewerFlights();
    }

    private void GetNewerFlights()
    {
      string message;

      if (_busyLevel != 0)
      {
        message = "Hang on - I'm busy!";
        Toast.MakeText(this, message, ToastLength.Short).Show();
        Say(message, "English");
        return;
      }

      message = "Getting information...";
      _navBar.Visibility = ViewStates.Visible;
      _busyLevel++;
      ShowProgressBar(true);
      ShowStatusMessage(StatusMessageType.Informational, message);
      IElvevikService service = new ElvevikService(this.FilesDir.Path);
      service.GetAirportInfoCompleted += Svc_GetAirportInfoCompleted;
      // Pre-increment, so the first newer request after a reset is page 1, then 2, and so on.
      service.GetAirportInfo(_airport, ++_newerPagesFetched);
    }

    private void GetOlderFlights()
    {
      string message;

      if (_busyLevel != 0)
      {
        message = "Hang on - I'm busy!";
        Toast.MakeText(this, message, ToastLength.Short).Show();
        Say(message, "English");
        return;
      }

      message = "Getting information...";
      _navBar.Visibility = ViewStates.Visible;
      _busyLevel++;
      ShowProgressBar(true);
      ShowStatusMessage(StatusMessageType.Informational, message);
      IElvevikService service = new ElvevikService(this.FilesDir.Path);
      service.GetAirportInfoCompleted += Svc_GetAirportInfoCompleted;
      // Pre-decrement, so the first older request is page -1, then -2; the completion handler
      // prepends any page number of 0 or less.
      service.GetAirportInfo(_airport, --_olderPagesFetched);
    }

    private void UpdateTotal()
    {
      int count = _arrivalsAdapter.FlightCount;
      // A count of 12 gives "Arrivals (12)"; a count of 0 leaves just "Arrivals". Menu items 0 and
      // 1 are taken to be the arrivals and departures tabs.
      string text = $"Arrivals{(count == 0 ? string.Empty : $" ({count})")}";
      _navBar.Menu.GetItem(0).SetTitle(text);
      count = _departuresAdapter.FlightCount;
      text = $"Departures{(count == 0 ? string.Empty : $" ({count})")}";
      _navBar.Menu.GetItem(1).SetTitle(text);
    }

    private void ShowOrHideNoFlightsLegend()
    {
      // Everything is hidden first; only a list tab with no flights shows the label and both page
      // buttons again. Invisible keeps the label's layout space, unlike Gone.
      _lblGetEarlierFlights.Visibility = ViewStates.Gone;
      _lblGetLaterFlights.Visibility = ViewStates.Gone;
      _lblNoFlights.Visibility = ViewStates.Invisible;

      switch (_currentView)
      {
        case Resource.Id.navarrivaltab:
          if (_arrivalsAdapter.FlightCount == 0)
          {
            _lblNoFlights.Visibility = ViewStates.Visible;
            _lblGetEarlierFlights.Visibility = ViewStates.Visible;
            _lblGetLaterFlights.Visibility = ViewStates.Visible;
          }
          break;

        case Resource.Id.navdeparturetab:
          if (_departuresAdapter.FlightCount == 0)
          {
            _lblNoFlights.Visibility = ViewStates.Visible;
            _lblGetEarlierFlights.Visibility = ViewStates.Visible;
            _lblGetLaterFlights.Visibility = ViewStates.Visible;
          }
          break;
      }
    }

    private void GetRating()
    {
      // Cached: runs the request only once per activity, and on success chains into
      // GetAirportImage.
      if (_airportRating != null)
        return;

      string message;

      if (_busyLevel != 0)
      {
        message = "Hang on - I'm busy!";
        Toast.MakeText(this, message, ToastLength.Short).Show();
        Say(message, "English");
        return;
      }

      message = "Getting information...";
      _navBar.Visibility = ViewStates.Visible;
      _busyLevel++;
      ShowProgressBar(true);
      ShowStatusMessage(StatusMessageType.Informational, message);
      IElvevikService service = new ElvevikService(this.FilesDir.Path);
      service.GetAirportRatingCompleted += Svc_GetAirportRatingCompleted;
      service.GetAirportRating(_airport.Code);
    }

    private void GetAirportImage()
    {
      if (_airportImage != null)
        return;

      string message;

      if (_busyLevel != 0)
      {
        message = "Hang on - I'm busy!";
        Toast.MakeText(this, message, ToastLength.Short).Show();
        Say(message, "English");
        return;
      }

      message = "Getting information...";
      _navBar.Visibility = ViewStates.Visible;
      _busyLevel++;
      ShowProgressBar(true);
      ShowStatusMessage(StatusMessageType.Informational, message);
      IElvevikService service = new ElvevikService(this.FilesDir.Path);
      service.GetAirportImageCompleted += Svc_GetAirportImageCompleted;
      service.GetAirportImage(_airport.Code);
    }

    private async void CheckStickyHeaderVisibility()
    {
      // This method reschedules itself after every run, so it polls about every 50 ms until the
      // activity finishes. The delay keeps it from tying up the UI thread.
      await System.Threading.Tasks.Task.Delay(50);
      if (IsFinishing)
        return;
      // On the map tab neither adapter is chosen, so the header is hidden and the poll simply
      // reschedules.
      AirportFlightsAdapter adapter = null;
      ListView listView = null;

      if (_currentView == Resource.Id.navarrivaltab)
      {
        adapter = _arrivalsAdapter;
        listView = _listViewArrivals;
      }
      else if (_currentView == Resource.Id.navdeparturetab)
      {
        adapter = _departuresAdapter;
        listView = _listViewDepartures;
      }

      if (adapter == null || adapter.FlightCount == 0)
      {
        _lblStickyHeader.Visibility = ViewStates.Gone;
        CheckStickyHeaderVisibility();
        return;
      }

      int index  = listView.FirstVisiblePosition;

      // -1 means the list has no laid-out rows yet; try again on the next tick.
      if (index == -1)
      {
        CheckStickyHeaderVisibility();
        return;
      }

      DateTime? dateToShow = null;

      // Date choice: a flight row gives its scheduled time, a separator its own date, and any
      // other top row, such as a page button, falls back to row 1 if that is a flight. Any
      // exception while reading rows is swallowed so the poll keeps running and the header shows
      // empty text.
      try
      {
        AirportFlight item = (AirportFlight)adapter[index];

        if (item.BehavesAs == AirportFlight.Behavior.FlightInfo)
        {
          dateToShow = item.GetScheduledTime();
        }
        else if (item.BehavesAs == AirportFlight.Behavior.DateSeparator)
        {
          dateToShow = item.SeparatorDate.Value;
        }
        else
        {
          if (adapter.Count > 1)
          {
            item = (AirportFlight)adapter[1];

            if (item.BehavesAs == AirportFlight.Behavior.FlightInfo)
            {
              dateToShow = item.GetScheduledTime();
            }
          }
        }
      }
      catch
      {
      }

      _lblStickyHeader.Visibility = ViewStates.Visible;
      // Formats as short weekday, day number and abbreviated month in the current culture.
      _lblStickyHeader.Text = dateToShow.HasValue ? dateToShow.Value.ToString("ddd d MMM") : string.Empty;
      CheckStickyHeaderVisibility();
    }

    private void Svc_OnPauseCompleted(object sender, ElvevikServiceResponse<int> e)
    {
      // The details control is looked up only here, and flights are requested afterwards, so the
      // flight completion handler can rely on it being assigned.
      _detailsCtrl = FindViewById<AirportDetailsControl>(Resource.Id.airportDetails);
      _detailsCtrl.Update(_airport);
      CheckStickyHeaderVisibility();
      RefreshFlights();
    }

    private void Svc_GetAirportInfoCompleted(object sender, ElvevikServiceResponse<AirportInfo> e)
    {
      // The busy level is lowered and the handler detached first, so later requests work even
      // after a failure.
      _busyLevel--;
      ShowProgressBar(false);
      HideStatusMessage();
      ((IElvevikService)sender).GetAirportInfoCompleted -= Svc_GetAirportInfoCompleted;      
    
      if (!e.Success || !string.IsNullOrEmpty(e.Error))
      {
        // On failure the tabs are hidden and the details and weather controls are cleared with
        // null.
        _navBar.Visibility = ViewStates.Gone;
        ShowStatusMessage(StatusMessageType.Failure, e.Error);
        _detailsCtrl.Update((AirportDetails)null);
        _weatherCtrl.Update(null, ElvevikApp.Database.UseMetricUnits);
        return;
      }

      // Page 1 comes from a first load or a refresh: it replaces details and weather and empties
      // both lists before new rows are added.
      if (e.Result.Page == 1)
      {
        _detailsCtrl.Update(e.Result.Details);
        _weatherCtrl.Update(e.Result.Weather, ElvevikApp.Database.UseMetricUnits);
        _arrivalsAdapter.ClearContents();
        _departuresAdapter.ClearContents();
      }

      // Rows are added only when both lists are present in the result.
      if (e.Result.Arrivals != null && e.Result.Departures != null)
      {
        // If this is a newer page
        if (e.Result.Page > 0)
        {
          _arrivalsAdapter.AppendContents(e.Result.Arrivals);
          _departuresAdapter.AppendContents(e.Result.Departures);
        }
        else
        {
          // Older pages are sorted by scheduled time before being placed in front; newer pages are
          // appended in the order received.
          _arrivalsAdapter.PrependContents(e.Result.Arrivals.OrderBy(p => p.GetScheduledTime()));
          _departuresAdapter.PrependContents(e.Result.Departures.OrderBy(p => p.GetScheduledTime()));
        }

        _arrivalsAdapter.NotifyDataSetChanged();
        _departuresAdapter.NotifyDataSetChanged();
      }

      UpdateTotal();
      ShowOrHideNoFlightsLegend();

      int arrivalCount = _arrivalsAdapter.Count;
      int departureCount = _departuresAdapter.Count;

      // After a later newer page the lists jump to their last row; for example, 40 rows selects
      // position 39. Otherwise they jump to position 1, the second row.
      if (e.Result.Page > 1)
      {
        if (arrivalCount > 0)
          _listViewArrivals.SetSelection(_arrivalsAdapter.Count - 1);
        if (departureCount > 0)
          _listViewDepartures.SetSelection(_departuresAdapter.Count - 1);
      }
      else
      {
        if (arrivalCount > 0)
          _listViewArrivals.SetSelection(1);
        if (departureCount > 0)
          _listViewDepartures.SetSelection(1);
      }

      // Statistics are recomputed from every page's result, not just the first.
      _flightStatsCtrl.Update(e.Result);
    }

    private void Svc_GetAirportRatingCompleted(object sender, ElvevikServiceResponse<AirportRating> e)
    {
      // The busy level must drop before GetAirportImage is called at the end, or that call's busy
      // check would refuse it.
      _busyLevel--;
      ShowProgressBar(false);
      HideStatusMessage();
      ((IElvevikService)sender).GetAirportRatingCompleted -= Svc_GetAirportRatingCompleted;

      if (!e.Success || !string.IsNullOrEmpty(e.Error))
      {
        _navBar.Visibility = ViewStates.Gone;
        ShowStatusMessage(StatusMessageType.Failure, e.Error);
        _ratingCtrl.Update(null);
        return;
      }

      // Cached so later visits to the map tab skip the request.
      _airportRating = e.Result;
      _ratingCtrl.Update(_airportRating);

      GetAirportImage();
    }

    private void Svc_GetAirportImageCompleted(object sender, ElvevikServiceResponse<byte[]> e)
    {
      _busyLevel--;
      ShowProgressBar(false);
      HideStatusMessage();
      ((IElvevikService)sender).GetAirportImageCompleted -= Svc_GetAirportImageCompleted;

      if (!e.Success || !string.IsNullOrEmpty(e.Error))
      {
        _navBar.Visibility = ViewStates.Gone;
        ShowStatusMessage(StatusMessageType.Failure, e.Error);
        _imgCtrl.Update(null);
        return;
      }

      // Stored so the image is fetched at most once per activity.
      _airportImage = e.Result;
      _imgCtrl.Update(_airportImage);
    }
  }
}
