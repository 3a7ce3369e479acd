/*
 * Lets the user pick an airline from a list that is filled by a service search on the text in the
 * search box. Each text change starts a new search unless one is already running, and each
 * completed search replaces the list. A tapped airline is stored in the static Airline property
 * and the screen finishes with Ok. Back clears the search text first and finishes with Canceled
 * only when the box is already empty.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Elvevik
{
    [Activity(Label = "Select Airline", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    class SelectAirlineActivity : ElvevikActivity, AdapterView.IOnItemClickListener
    {
        private AirlinesAdapter _adapter;
        private ClearableEditControl _searchCtrl;
        private ListView _listViewAirlines;

        /// <summary>
        /// The caller reads this after an Ok result; a cancelled selection leaves it unchanged.
        /// </summary>
        public static Airline Airline { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            this.SupportActionBar.SetBackgroundDrawable(new ColorDrawable(ElvevikApp.BackgroundColor));
            this.SetContentView(Resource.Layout.SelectAirline);
            InitializeTTS();
            this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            this.SupportActionBar.SetDisplayShowHomeEnabled(true);

            InitializeView();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// Back is two-step: it empties a non-empty search box and stays on the screen, and only a
        /// second back cancels.
        /// </summary>
        public override void OnBackPressed()
        {
            if (!string.IsNullOrEmpty(_searchCtrl.Text))
            {
                _searchCtrl.Clear();
            }
            else
            {
                Intent intent = new Intent();
                SetResult(global::Android.App.Result.Canceled, intent);
                Finish();
            }
        }

        /// <summary>
        /// The keyboard is hidden before finishing so it doesn't stay over the returning screen.
        /// </summary>
        public void OnItemClick(AdapterView parent, View view, int position, long id)
        {
            HideKeyboard();
            Airline = (Airline)_adapter[position];

            SetResult(global::Android.App.Result.Ok);
            this.Finish();
            this.OverridePendingTransition(Resource.Animation.fadeout_scale, Resource.Animation.fadeout_slidedown);
        }

        private void InitializeView()
        {
            _searchCtrl = FindViewById<ClearableEditControl>(Resource.Id.searchCtrl);
            _searchCtrl.Hint = "Search";
            _searchCtrl.Visibility = ViewStates.Visible;
            _searchCtrl.OnTextChanged += _searchCtrl_OnTextChanged;

            _adapter = new AirlinesAdapter(this, new List<Airline>());
            _listViewAirlines = FindViewById<ListView>(Resource.Id.listViewAirlines);
            _listViewAirlines.Adapter = _adapter;
            _listViewAirlines.OnItemClickListener = this;

            // The first search runs at once with the box's current text, so the list is filled
            // before the user types.
            GetAirlines();
        }

        private void GetAirlines()
        {
            // Only one search runs at a time; a call while busy shows a toast and speaks the
            // message instead.
            if (_busyLevel != 0)
            {
                string msg = "Hang on - I'm busy!";
                Toast.MakeText(this, msg, ToastLength.Short).Show();
                Say(msg, "English");
                return;
            }

            _busyLevel += 1;
            ShowProgressBar(true);
            HideStatusMessage();

            IElvevikService svc = new ElvevikService(this.FilesDir.Path);
            svc.FindAirlinesCompleted += Svc_FindAirlinesCompleted;
            // The search text is trimmed before sending, so leading or trailing spaces alone don't
            // change the query.
            svc.FindAirlines(_searchCtrl.Text.Trim());
        }

        private void _searchCtrl_OnTextChanged(object sender, string text)
        {
            // Text typed while a search is running starts no new search, so the list shows the
            // results for the text at the time that search began.
            if (_busyLevel > 0)
                return; // do not request another search if a search is already underway

            GetAirlines();
        }

        private void Svc_FindAirlinesCompleted(object sender, ElvevikServiceResponse<List<Airline>> e)
        {
            _busyLevel--;
            ShowProgressBar(false);
            HideStatusMessage();
            ((IElvevikService)sender).FindAirlinesCompleted -= Svc_FindAirlinesCompleted;

            // On failure the error is shown as a Failure message and the previous list is kept.
            if (!e.Success || !string.IsNullOrEmpty(e.Error))
            {
                ShowStatusMessage(StatusMessageType.Failure, e.Error);
                return;
            }

            _adapter.ReplaceContents(e.Result);
            _adapter.NotifyDataSetChanged();
        }
    }
}
