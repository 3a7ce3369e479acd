/*
 * Finds airports in any country by querying the service as the user types, instead of filtering a
 * list loaded once. Each text change of three or more characters starts its own request, and the
 * newest request is recorded in _lastSearch. Replies from older requests are dropped when they
 * arrive. Picking a row copies that airport with its own Country into the static Airport property,
 * sets an Ok result and finishes.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Elvevik
{
	[Activity(Label = "Select Airport", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]						
	class SelectAirportByCodeActivity : ElvevikActivity, AdapterView.IOnItemClickListener
	{
		AirportsAdapter _adapter;
		ClearableEditControl _searchCtrl;
		ListView _listViewAirports;
		/// <summary>
		/// Holds the service object of the newest search; the reply handler compares against it to
		/// ignore older replies.
		/// </summary>
		ElvevikService _lastSearch;

		public static Airport Airport { get; private set; }

		#region overrides

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			Airport = null;
			SupportActionBar.SetBackgroundDrawable(new ColorDrawable(ElvevikApp.BackgroundColor));

			SetContentView(Resource.Layout.activity_select_airportbycode);

			InitializeTTS();

			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetDisplayShowHomeEnabled(true);

			InitializeView();
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:

					OnBackPressed();
					return true;

				default: break;
			}

			return base.OnOptionsItemSelected(item);
		}

		public override void OnBackPressed()
		{
			if (!string.IsNullOrEmpty(_searchCtrl.Text))
			{
				_searchCtrl.Clear();
				return;
			}

			var intent = new Android.Content.Intent();
			SetResult(Result.Canceled, intent);
			Finish();
		}

		#endregion overrides

		#region AdapterView.IOnItemClickListener

		public void OnItemClick(AdapterView parent, View view, int position, long id)
		{
			HideKeyboard();

			var airport = (Airport)_adapter[position];
			// No country was chosen on this screen, so the airport's own Country is used.
			Airport = new Airport(airport, airport.Country);

			SetResult(Result.Ok);
			Finish();
			OverridePendingTransition( Resource.Animation.abc_slide_in_bottom, Resource.Animation.abc_slide_out_bottom);
		}

		#endregion AdapterView.IOnItemClickListener

		#region private methods

		void InitializeView()
		{
			_searchCtrl = FindViewById<ClearableEditControl>(Resource.Id.ctrlSearch);
			_searchCtrl.Hint = "Type airport code, name or city";
			_searchCtrl.Visibility = ViewStates.Visible;
			_searchCtrl.OnTextChanged += _searchCtrl_OnTextChanged;

			_adapter = new AirportsAdapter(this, new List<Airport>());
			_listViewAirports = FindViewById<ListView>(Resource.Id.listViewAirports);
			_listViewAirports.Adapter = _adapter;
			_listViewAirports.OnItemClickListener = this;

			// The search box gets focus and the soft keyboard opens at once, because nothing is
			// listed until the user types.
			_searchCtrl.RequestFocus();

			var manager = (InputMethodManager)GetSystemService(InputMethodService);
			manager.ShowSoftInput(_searchCtrl, ShowFlags.Implicit);
		}

		void GetAirports(string searchString)
		{
			// There is no busy check, so each keystroke past the threshold starts a new request,
			// and replies may arrive in any order; only the latest request's reply is shown.
			_busyLevel++;
			ShowProgressBar(true);

			var svc = new ElvevikService(FilesDir.Path);
			_lastSearch = svc;
			svc.FindAirportsCompleted += Svc_FindAirportsCompleted;
			svc.FindAirports(searchString);
		}
			
		void _searchCtrl_OnTextChanged(object sender, string text)
		{
			// "OS" starts no request, while "OSL" does; shorter text leaves the previous results
			// on screen.
			if (text.Length >= 3)
			{
				GetAirports(text);
			}
		}

		void Svc_FindAirportsCompleted(object sender, ElvevikServiceResponse<List<Airport>> e)
		{
			// The counter is decremented and the progress bar hidden for every reply, stale or
			// not, so each increment in GetAirports is matched.
			_busyLevel--;
			ShowProgressBar(false);
			HideStatusMessage();

			var svc = (IElvevikService)sender;
			svc.FindAirportsCompleted -= Svc_FindAirportsCompleted;

			// A reply from any request other than the newest is dropped after its handler is
			// detached.
			if (svc != _lastSearch)
				return;

			if (!e.Success || !string.IsNullOrEmpty(e.Error))
			{
				ShowStatusMessage(StatusMessageType.Failure, e.Error);
				return;
			}

			// The adapter's own filter is never set on this screen, so ReplaceContents shows every
			// returned airport.
			_adapter.ReplaceContents(e.Result);
			_adapter.NotifyDataSetChanged();
		}

		#endregion private methods
	}
}
