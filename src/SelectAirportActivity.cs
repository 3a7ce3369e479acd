/*
 * Lists the airports of one country, fetched from the service once when the screen opens and then
 * filtered locally as the user types. The caller passes the country in through the static Country
 * property before starting this screen. Tapping a row stores a copy of that airport, tagged with
 * the country name, in the static Airport property, sets an Ok result and finishes, and the caller
 * reads the selection from that property. Back first clears any search text and cancels only when
 * the text is already empty.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Elvevik
{
	[Activity(Label = "Select Airport", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]						
	class SelectAirportActivity : ElvevikActivity, AdapterView.IOnItemClickListener
	{
		AirportsAdapter _adapter;
		ClearableEditControl _searchCtrl;
		TextView _lblTitle;
		ListView _listViewAirports;

		/// <summary>
		/// Must be set before this activity starts, because InitializeView and GetAirports read
		/// Country.Name right away.
		/// </summary>
		public static Country Country { get; set; }
		/// <summary>
		/// Reset to null in OnCreate so that a caller never reads a selection left over from an
		/// earlier visit.
		/// </summary>
		public static Airport Airport { get; private set; }

		#region overrides

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			Airport = null;
			SupportActionBar.SetBackgroundDrawable(new ColorDrawable(ElvevikApp.BackgroundColor));

			SetContentView(Resource.Layout.activity_select_airport);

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
			// The first back press clears the filter and keeps the screen open; only a back press
			// with empty text cancels.
			if (!string.IsNullOrEmpty(_searchCtrl.Text))
			{
				_searchCtrl.Clear();
				return;
			}

			var intent = new Android.Content.Intent();
			SetResult( Result.Canceled, intent);
			Finish();
		}

		#endregion overrides

		#region AdapterView.IOnItemClickListener

		public void OnItemClick(AdapterView parent, View view, int position, long id)
		{
			HideKeyboard();

			// The adapter's indexer reads the filtered list, so the position matches the row the
			// user actually sees.
			var airport = (Airport)_adapter[position];
			Airport = new Airport(airport, Country.Name);

			SetResult(Result.Ok);
			Finish();
			OverridePendingTransition( Resource.Animation.abc_slide_in_bottom, Resource.Animation.abc_slide_out_bottom);
		}

		#endregion AdapterView.IOnItemClickListener

		#region private methods

		void InitializeView()
		{
			_searchCtrl = FindViewById<ClearableEditControl>(Resource.Id.ctrlSearch);
			_searchCtrl.Hint = "Search airports";
			_searchCtrl.Visibility = ViewStates.Visible;
			_searchCtrl.OnTextChanged += _searchCtrl_OnTextChanged;

			_lblTitle = FindViewById<TextView>(Resource.Id.lblTitle);
			_lblTitle.Text = Country.Name.ToUpper();

			_adapter = new AirportsAdapter(this, new List<Airport>());
			_listViewAirports = FindViewById<ListView>(Resource.Id.listViewAirports);
			_listViewAirports.Adapter = _adapter;
			_listViewAirports.OnItemClickListener = this;

			GetAirports();
		}

		void GetAirports()
		{
			// A nonzero _busyLevel means an earlier request has not finished yet; the user is
			// told, and no second request starts.
			if (_busyLevel != 0)
			{
				string msg = "Hang on - I'm busy!";
				Toast.MakeText(this, msg, ToastLength.Short).Show();
				Say(msg, "English");
				return;
			}

			_busyLevel++;
			ShowProgressBar(true);
			ShowStatusMessage(StatusMessageType.Informational, string.Format("Getting airports in {0}...", Country.Name));

			var svc = new ElvevikService(FilesDir.Path);
			svc.GetAirportsCompleted += Svc_GetAirportsCompleted;
			svc.GetAirports(Country.Name);
		}

		void _searchCtrl_OnTextChanged(object sender, string text)
		{
			_adapter.ApplyFilter(text);
		}

		void Svc_GetAirportsCompleted(object sender, ElvevikServiceResponse<List<Airport>> e)
		{
			_busyLevel--;
			ShowProgressBar(false);
			HideStatusMessage();

			var svc = (IElvevikService)sender;
			// Each request uses a new service object, so the handler is detached from the one that
			// answered.
			svc.GetAirportsCompleted -= Svc_GetAirportsCompleted;

			// The load counts as failed if the success flag is false or any error text is present;
			// the error is shown and the list stays as it was.
			if (!e.Success || !string.IsNullOrEmpty(e.Error))
			{
				ShowStatusMessage(StatusMessageType.Failure, e.Error);
				return;
			}

			_adapter.ReplaceContents(e.Result);
			// ReplaceContents already notifies through ApplyFilter, so this line repeats that
			// notification.
			_adapter.NotifyDataSetChanged();
		}

		#endregion private methods
	}
}
