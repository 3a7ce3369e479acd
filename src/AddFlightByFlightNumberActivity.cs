/*
 * Lets the user pick an airline and type a numeric flight number, then looks up matching flights
 * through ElvevikService and lists them. Airline choice goes out and comes back through the static
 * SelectAirlineActivity.Airline property, with request code 1 linking the launch to
 * OnActivityResult. A search raises _busyLevel, and the completion handler lowers it and detaches
 * itself from the service. Tapping a flight row stores it in the static Flight property and
 * finishes the activity, so the caller reads Flight afterwards; it stays null if the user leaves
 * without choosing.
 */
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
using System.Collections.Generic;
using System.Linq;

namespace Elvevik
{
  [Activity(Label = "Add Flight", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.KeyboardHidden)]
  internal class AddFlightByFlightNumberActivity : ElvevikActivity, AdapterView.IOnItemClickListener
  {
    private Airline _airline;
    private Button _btnSelectAirline;
    private EditText _txtFlightNumber;
    private Button _btnFindFlights;
    private ListView _listViewFlights;
    private FlightInfosAdapter _adapter;

    /// <summary>
    /// Static so the launching activity can read the choice after this one finishes; OnCreate
    /// resets it to null so a choice from an earlier visit is never returned.
    /// </summary>
    public static FlightInfo Flight { get; private set; }

    protected override void OnCreate(Bundle bundle)
    {
      base.OnCreate(bundle);
      SupportActionBar.SetBackgroundDrawable(new ColorDrawable(ElvevikApp.BackgroundColor));
      SetContentView(Resource.Layout.AddFlightByFlightNumber);
      InitializeTTS();
      SupportActionBar.SetDisplayHomeAsUpEnabled(true);
      SupportActionBar.SetDisplayShowHomeEnabled(true);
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

    /// <summary>
    /// Always reports Result.Ok, whether or not a flight was chosen, so callers must test Flight
    /// for null rather than rely on the result code.
    /// </summary>
    public override void OnBackPressed()
    {
      Intent intent = new Intent();
      SetResult(Result.Ok, intent);
      Finish();
    }

    protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
    {
      base.OnActivityResult(requestCode, resultCode, data);
          
      // Request code 1 is the one passed to StartActivityForResult in _btnSelectAirline_Click.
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
      _txtFlightNumber = FindViewById<EditText>(Resource.Id.editFlightNumber);
      _btnFindFlights = FindViewById<Button>(Resource.Id.buttonFindFlights);
      _btnFindFlights.Click += _btnFindFlights_Click;
      _adapter = new FlightInfosAdapter(this, new List<FlightInfo>());
      _listViewFlights = FindViewById<ListView>(Resource.Id.listViewFlights);
      _listViewFlights.Adapter = _adapter;
      _listViewFlights.OnItemClickListener = this;
    }

    public void OnItemClick(AdapterView parent, View view, int position, long id)
    {
      // Separator rows carry no flight and are ignored; a flight is handed back through Flight.
      var viewModel = (FlightInfoViewModel)_adapter.GetItemAt(position);
      if (viewModel.BehavesAs != FlightInfoViewModel.Behavior.FlightInfo)
        return;

      Flight = viewModel.FlightInfo;
      OnBackPressed();
    }

    private void _btnFindFlights_Click(object sender, EventArgs e)
    {
      int flightNumber;

      // Both parts are required: with no airline, or with text such as "12a" or an empty box that
      // fails int parsing, only a warning is shown.
      if (_airline == null || !int.TryParse(_txtFlightNumber.Text.Trim(), out flightNumber))
      {
        ShowStatusMessage(StatusMessageType.Warning, "Select an airline and enter a flight number.");
        return;
      }

      // A tap while a search is still pending is refused with a toast and a spoken message instead
      // of starting a second request.
      if (_busyLevel != 0)
      {
        string msg = "Hang on - I'm busy!";
        Toast.MakeText(this, msg, ToastLength.Short).Show();
        Say(msg, "English");
        return;
      }

      _busyLevel += 1;
      HideKeyboard();
      ShowProgressBar(true);
      HideStatusMessage();

      IElvevikService svc = new ElvevikService(this.FilesDir.Path);
      svc.FindFlightsByNumberCompleted += Svc_FindFlightsByNumberCompleted;
      svc.FindFlightsByNumber(_airline.Code, flightNumber);
    }

    private void Svc_FindFlightsByNumberCompleted(object sender, ElvevikServiceResponse<List<AirportFlight>> e)
    {
      // The busy level is lowered before the result is checked, so a failed lookup still lets the
      // user search again.
      _busyLevel--;
      ShowProgressBar(false);
      ((IElvevikService)sender).FindFlightsByNumberCompleted -= Svc_FindFlightsByNumberCompleted;

      if (!e.Success || !string.IsNullOrEmpty(e.Error))
      {
        ShowStatusMessage(StatusMessageType.Failure, e.Error);
        return;
      }

      // Each AirportFlight is wrapped in a FlightInfo, and the list is replaced rather than
      // appended to.
      _adapter.ReplaceContents(e.Result.Select(p => new FlightInfo(p)));
    }

    private void _btnSelectAirline_Click(object sender, EventArgs e)
    {
      SelectAirlineActivity.Airline = _airline;
      Intent intent = new Intent(this, typeof(SelectAirlineActivity));
      StartActivityForResult(intent, 1);
      OverridePendingTransition(Resource.Animation.slide_up, Resource.Animation.fadeout);
    }
  }
}
