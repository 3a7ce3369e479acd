using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using System;

namespace Elvevik
{
  [Activity(Label = "Add Flight", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.KeyboardHidden)]
  internal class AddFlightByFlightNumberActivity : ElvevikActivity
  {
    private Airline _airline;
    private Button _btnSelectAirline;

    public static FlightInfo Flight { get; private set; }

    protected override void OnCreate(Bundle bundle)
    {
      base.OnCreate(bundle);
      SupportActionBar.SetBackgroundDrawable(new ColorDrawable(ElvevikApp.BackgroundColor));
      SetContentView(Resource.Layout.AddFlightByFlightNumber);
      InitializeTTS();
      SupportActionBar.SetDisplayHomeAsUpEnabled(true);
      SupportActionBar.SetDisplayShowHomeEnabled(true);
      // Flight is static and outlives the activity, so it is reset here to stop a flight from an
      // earlier visit to this screen leaking into this one.
      Flight = null;
      InitializeView();
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
      switch (item.ItemId)
      {
        case Android.Resource.Id.Home:
          OnBackPressed();
          return true;
      }

      return base.OnOptionsItemSelected(item);
    }

    public override void OnBackPressed()
    {
      // Result is always Ok with an empty intent, so the caller cannot tell a completed add from a
      // cancel by the result code.
      Intent intent = new Intent();
      SetResult(Result.Ok, intent);
      Finish();
    }

    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
    {
      base.OnActivityResult(requestCode, resultCode, data);
          
      // Request code 1 is the one used when opening SelectAirlineActivity; the chosen airline
      // comes back through its static property, not through the intent.
      if (resultCode == Result.Ok && requestCode == 1)
      { 
        _airline = SelectAirlineActivity.Airline;
        _btnSelectAirline.Text = _airline.Name;
      }
    }

    private void InitializeView()
    {
      _btnSelectAirline = FindViewById<Button>(Resource.Id.buttonSelectAirline);
      _btnSelectAirline.Click += _btnSelectAirline_Click;          
    }

    private void _btnSelectAirline_Click(object sender, EventArgs e)
    {
      // The current choice is handed over through a static so the picker can open with it
      // preselected; it is null until an airline has been chosen once.
      SelectAirlineActivity.Airline = _airline;
      Intent intent = new Intent(this, typeof(SelectAirlineActivity));
      StartActivityForResult(intent, 1);
      OverridePendingTransition(Resource.Animation.slide_up, Resource.Animation.fadeout);
    }
  }
}
