/*
 * First step of a two-screen airport picker. It loads the country list from the service once,
 * filters it locally by name prefix and, on a tap, hands the country to SelectAirportActivity
 * through that class's static Country property before starting it for a result with request code
 * 0. When the airport screen returns Ok, this screen copies SelectAirportActivity.Airport into its
 * own static Airport, reports Ok and finishes, so its caller reads the airport from here. If the
 * airport screen is cancelled, this screen stays open for another choice.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Elvevik
{
	[Activity(Label = "Select Country", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]						
	class SelectCountryActivity : ElvevikActivity, AdapterView.IOnItemClickListener
	{
		CountriesAdapter _adapter;
		ClearableEditControl _searchCtrl;
		ListView _listViewCountries;

		/// <summary>
		/// Reset to null in OnCreate, and filled only after the airport screen returns Ok.
		/// </summary>
		public static Airport Airport { get; private set; }

		#region overrides

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			Airport = null;
			SupportActionBar.SetBackgroundDrawable(new ColorDrawable(ElvevikApp.BackgroundColor));

			SetContentView(Resource.Layout.activity_select_country);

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

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Android.Content.Intent data)
		{
			if (resultCode == Result.Ok)
			{
				// Request code 0 matches the StartActivityForResult call in OnItemClick.
				if (requestCode == 0)
				{
					// Copied before Finish so that this screen's caller finds the airport on this
					// class.
					Airport = SelectAirportActivity.Airport;
					SetResult(Result.Ok);
					Finish();

					OverridePendingTransition(Resource.Animation.abc_slide_in_bottom, Resource.Animation.abc_slide_out_bottom);
				}
			}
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

			// get airports in this country
			var intent = new Android.Content.Intent(this, typeof(SelectAirportActivity));
			// Set before the activity starts, because SelectAirportActivity reads Country during
			// its OnCreate.
			SelectAirportActivity.Country = (Country)_adapter[position];
			StartActivityForResult(intent, 0);			
			// The airport screen slides in from the top, and on selection it slides out toward the
			// bottom.
			OverridePendingTransition(Resource.Animation.abc_slide_in_top, Resource.Animation.abc_slide_out_top);
		}

		#endregion AdapterView.IOnItemClickListener

		#region private methods

		void InitializeView()
		{
			_searchCtrl = FindViewById<ClearableEditControl>(Resource.Id.ctrlSearch);
			_searchCtrl.Hint = "Search countries";
			_searchCtrl.Visibility = ViewStates.Visible;
			_searchCtrl.OnTextChanged += _searchCtrl_OnTextChanged;

			_adapter = new CountriesAdapter(this, new List<Country>());
			_listViewCountries = FindViewById<ListView>(Resource.Id.listViewCountries);
			_listViewCountries.Adapter = _adapter;
			_listViewCountries.OnItemClickListener = this;

			GetCountries();
		}

		void GetCountries()
		{
			// A nonzero _busyLevel means a request is still pending; the user is warned and
			// nothing else starts.
			if (_busyLevel != 0)
			{
				string msg = "Hang on - I'm busy!";
				Toast.MakeText(this, msg, ToastLength.Short).Show();
				Say(msg, "English");
				return;
			}

			_busyLevel++;
			ShowProgressBar(true);
			ShowStatusMessage(StatusMessageType.Informational, "Getting countries...");

			var svc = new ElvevikService(FilesDir.Path);
			svc.GetCountriesCompleted += Svc_GetCountriesCompleted;
			svc.GetCountries();
		}

		void _searchCtrl_OnTextChanged(object sender, string text)
		{
			_adapter.ApplyFilter(text);
		}

		void Svc_GetCountriesCompleted(object sender, ElvevikServiceResponse<List<Country>> e)
		{
			_busyLevel--;
			ShowProgressBar(false);
			HideStatusMessage();

			var svc = (IElvevikService)sender;
			svc.GetCountriesCompleted -= Svc_GetCountriesCompleted;

			// A false success flag or any error text counts as failure; the message is shown and
			// the list stays empty.
			if (!e.Success || !string.IsNullOrEmpty(e.Error))
			{
				ShowStatusMessage(StatusMessageType.Failure, e.Error);
				return;
			}

			// ReplaceContents reapplies the current search text, so anything typed before the
			// reply is still honoured.
			_adapter.ReplaceContents(e.Result);
			_adapter.NotifyDataSetChanged();
		}

		#endregion private methods
	}
}
