/*
 * Edits four on/off preferences. OnCreate loads each switch from ElvevikApp.Database, and tapping
 * anywhere on a table row flips that row's switch. Leaving the screen writes all four values back
 * as one Preferences object and always reports Ok. The settings are saved only on leaving, not
 * when each switch changes.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;

namespace Elvevik
{
	[Activity(Label = "Settings", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]						
	class SettingsActivity : ElvevikActivity
	{
		TableRow _tblRowUse24HourClock;
		TableRow _tblRowUseMetricUnits;
		TableRow _tblRowShowArrivedDepartedFlightsInLightText;
		TableRow _tblRowAddAirportsIBrowseToMyAirports;

		Switch _switchUse24HourClock;
		Switch _switchUseMetricUnits;
		Switch _switchShowArrivedDepartedFlightsInLightText;
		Switch _switchAddAirportsIBrowseToMyAirports;

		#region overrides

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SupportActionBar.SetBackgroundDrawable(new ColorDrawable(ElvevikApp.BackgroundColor));

			SetContentView(Resource.Layout.activity_settings);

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

					// The Up button goes through OnBackPressed, so it saves the settings the same
					// way as the back key.
					OnBackPressed();
					return true;

				default: break;
			}

			return base.OnOptionsItemSelected(item);
		}

		public override void OnBackPressed()
		{
			// The argument order must match the Preferences constructor: 24-hour clock, metric
			// units, light text for arrived or departed flights, then adding browsed airports.
			var prefs = new Preferences(
				_switchUse24HourClock.Checked, 
				_switchUseMetricUnits.Checked,
				_switchShowArrivedDepartedFlightsInLightText.Checked,
				_switchAddAirportsIBrowseToMyAirports.Checked);

			// Written before Finish so that the calling screen reads the new values when it
			// resumes.
			ElvevikApp.Database.SetPreferences(prefs);
			var intent = new Android.Content.Intent();
			SetResult(Result.Ok, intent);
			Finish();
		}

		#endregion overrides

		#region private methods

		void InitializeView()
		{
			_switchUse24HourClock = FindViewById<Switch>(Resource.Id.switchUse24HourClock);
			_tblRowUse24HourClock = FindViewById<TableRow>(Resource.Id.tblRowUse24HourClock);
			// The whole row toggles the switch, so a tap anywhere on the row counts, not only on
			// the switch itself.
			_tblRowUse24HourClock.Click += (s, e) =>
			{
				_switchUse24HourClock.Checked = !_switchUse24HourClock.Checked;
			};

			_switchUseMetricUnits = FindViewById<Switch>(Resource.Id.switchUseMetricUnits);
			_tblRowUseMetricUnits = FindViewById<TableRow>(Resource.Id.tblRowUseMetricUnits);
			_tblRowUseMetricUnits.Click += (s, e) =>
			{
				_switchUseMetricUnits.Checked = !_switchUseMetricUnits.Checked;
			};

			_switchShowArrivedDepartedFlightsInLightText = FindViewById<Switch>(Resource.Id.switchShowArrivedDepartedFlightsInLightText);
			_tblRowShowArrivedDepartedFlightsInLightText = FindViewById<TableRow>(Resource.Id.tblRowShowArrivedDepartedFlightsInLightText);
			_tblRowShowArrivedDepartedFlightsInLightText.Click += (s, e) =>
			{
				_switchShowArrivedDepartedFlightsInLightText.Checked = !_switchShowArrivedDepartedFlightsInLightText.Checked;
			};

			_switchAddAirportsIBrowseToMyAirports = FindViewById<Switch>(Resource.Id.switchAddAirportsIBrowseToMyAirports);
			_tblRowAddAirportsIBrowseToMyAirports = FindViewById<TableRow>(Resource.Id.tblRowAddAirportsIBrowseToMyAirports);
			_tblRowAddAirportsIBrowseToMyAirports.Click += (s, e) =>
			{
				_switchAddAirportsIBrowseToMyAirports.Checked = !_switchAddAirportsIBrowseToMyAirports.Checked;
			};

			// The stored values are applied after the handlers are attached. Setting Checked does
			// not raise the row Click, so loading does not flip any switch.
			_switchUse24HourClock.Checked = ElvevikApp.Database.Use24HourClock;
			_switchUseMetricUnits.Checked = ElvevikApp.Database.UseMetricUnits;
			_switchShowArrivedDepartedFlightsInLightText.Checked = ElvevikApp.Database.ShowArrivedDepartedFlightsInLightText;
			_switchAddAirportsIBrowseToMyAirports.Checked = ElvevikApp.Database.AddAirportsIBrowseToMyAirports;
		}

		#endregion private methods
	}
}
