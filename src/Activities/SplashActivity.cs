/*
 * Launcher screen that checks storage permission, opens the app database and then reveals the main
 * navigation buttons. OnCreate inflates the layout and wires the buttons. OnStart either continues
 * straight away when write access to external storage is already granted, or shows a dialog that
 * leads to the permission request, whose answer arrives in OnRequestPermissionsResult. Both paths
 * then create the log folder and open the database through a new ElvevikService. The completion
 * handler stores the database in ElvevikApp.Database, waits 1500 ms through the service's Pause,
 * and then animates the buttons into view.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Widget;
using Android.Support.Transitions;
using System.IO;
using Android.Support.V4.App;

namespace Elvevik.Activities
{
  /// <summary>
  /// MainLauncher makes this the app's entry point; listing Orientation under ConfigurationChanges
  /// means rotation does not recreate the activity, and the screen is locked to portrait anyway.
  /// </summary>
  [Activity(Label = "Elvevik", MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation, Theme = "@style/AppTheme", ScreenOrientation = ScreenOrientation.Portrait)]
  public class SplashActivity : ElvevikActivity
  {
    /// <summary>
    /// Root of the transition animated when the buttons appear.
    /// </summary>
    LinearLayout _layoutSplash;
    /// <summary>
    /// Hidden only when opening the database fails.
    /// </summary>
    ProgressBar _progressBar;
    /// <summary>
    /// The button fields are filled in InitializeView and made visible only after the database
    /// opens and the pause ends.
    /// </summary>
    Button _btnArrivalsDepartures;
    Button _btnMyFlights;
    Button _btnMyTrips;
    Button _btnSettings;
    DateTime _tmStarted;

    protected override void OnCreate(Bundle savedInstanceState)
    {
      // SetContentView must run before InitializeView, because every FindViewById there needs the
      // inflated Splash layout.
      base.OnCreate(savedInstanceState);

      // Create your application here
      SupportActionBar.SetBackgroundDrawable(new ColorDrawable(ElvevikApp.BackgroundColor));
      SupportActionBar.Hide();
      SetContentView(Resource.Layout.Splash);

      // Initialize our text-to-speech converter
      InitializeTTS();

      // Initialize UI elements
      InitializeView();
    }

    protected override void OnStart()
    {
      // OnStart runs again whenever the activity becomes visible, for example on returning from a
      // screen opened here, so the permission check and database open repeat each time.
      base.OnStart();

      string strMessage;
      AlertDialog.Builder alert;

      if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) == Android.Content.PM.Permission.Granted)
      {
        // The folder needs the granted permission, so it is created only on this path or after a
        // successful request.
        InitializeStorage();
        OpenDatabase();
        return;
      }

      // Get external storage permission.
      strMessage = "Elvevik requires access to external storage in order to save error log files.";
      strMessage += " You will be asked to grant this permission.";
      alert = new AlertDialog.Builder(this);
      // Not cancelable, so pressing OK is the only way out and it always leads to the system
      // request; request code 0 is not checked in the result handler.
      alert.SetCancelable(false);
      alert.SetTitle("Permission Required");
      alert.SetMessage(strMessage);
      alert.SetPositiveButton("OK", (s, eventArgs) =>
      {
        ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.WriteExternalStorage }, 0);
      });
      alert.Show();


    }

    /// <summary>
    /// Only grantResults[0] is examined because exactly one permission is requested; a null or
    /// empty array, as when the request is interrupted, counts as denied.
    /// </summary>
    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
    {
      string strMessage;
      AlertDialog.Builder alert;

      base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

      if (grantResults != null && grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
      {
        InitializeStorage();
        OpenDatabase();
        return;
      }

      strMessage = "Elvevik cannot run without this permission and will exit.";
      alert = new AlertDialog.Builder(this);
      // On denial the only choice is OK, which exits through OnBackPressed.
      alert.SetCancelable(false);
      alert.SetTitle("Required Permission Not Granted");
      alert.SetMessage(strMessage);
      alert.SetPositiveButton("OK", (s, eventArgs) =>
      {
        OnBackPressed();
      });
      alert.Show();
    }

    /// <summary>
    /// Back from this screen closes the whole app: it removes the task from recents and kills the
    /// process instead of only finishing the activity.
    /// </summary>
    public override void OnBackPressed()
    {
      FinishAndRemoveTask();
      Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
    }

    #region Click Event Handlers

    /// <summary>
    /// Each navigation handler starts its target activity and then overrides the transition so it
    /// slides in from the side.
    /// </summary>
    void _btnArrivalsDepartures_Click(object sender, EventArgs e)
    {
      Intent intent;

      intent = new Intent(this, typeof(ArrivalsDeparturesActivity));
      StartActivity(intent);
      OverridePendingTransition(Resource.Animation.SlideInLeft, Resource.Animation.SlideOutLeft);
    }

    void _btnMyFlights_Click(object sender, EventArgs e)
    {
      Intent intent;

      intent = new Intent(this, typeof(MyFlightsActivity));
      StartActivity(intent);
      OverridePendingTransition(Resource.Animation.SlideInLeft, Resource.Animation.SlideOutLeft);
    }

    void _btnSettings_Click(object sender, EventArgs e)
    {
      Intent intent;

      intent = new Intent(this, typeof(SettingsActivity));
      StartActivity(intent);
      OverridePendingTransition(Resource.Animation.SlideInLeft, Resource.Animation.SlideOutLeft);
    }

    #endregion

    #region Service Event Handlers

    /// <summary>
    /// The handler unsubscribes itself first because each OpenDatabase call subscribes on its own
    /// service instance.
    /// </summary>
    private void Svc_OpenDatabaseCompleted(object sender, ElvevikServiceResponse<Database> e)
    {
      IElvevikService service;

      service = (IElvevikService)sender;
      service.OpenDatabaseCompleted -= Svc_OpenDatabaseCompleted;

      // Failure means either Success is false or Error is non-empty; the buttons then stay hidden
      // and only the status message remains.
      if (!e.Success || !String.IsNullOrEmpty(e.Error))
      {
        _progressBar.Visibility = ViewStates.Gone;
        ShowStatusMessage(StatusMessageType.Failure, e.Error);
        return;
      }


      // Save database so that it can be used throughout the app
      ElvevikApp.Database = e.Result;

      // Delay for some time to show splash screen at a minimum
      service.OnPauseCompleted += (object s, ElvevikServiceResponse<int> userData) =>
      {
        // BeginDelayedTransition animates the following visibility changes inside _layoutSplash
        // instead of showing them abruptly.
        TransitionManager.BeginDelayedTransition(_layoutSplash);
        _btnArrivalsDepartures.Visibility = ViewStates.Visible;
        _btnMyFlights.Visibility = ViewStates.Visible;
        _btnSettings.Visibility = ViewStates.Visible;
      };
      service.Pause(1500, 0);

    }

    #endregion

    #region Miscellaneous Routines

    private void InitializeView()
    {
      Typeface typeface;
      TextView txtTitle;
      TextView txtAppInfo;
      string strVersion;

      // Set final back color
      FindViewById<RelativeLayout>(Resource.Id.relMain).SetBackgroundColor(ElvevikApp.BackgroundColor);

      // Get control references
      _layoutSplash = FindViewById<LinearLayout>(Resource.Id.layoutSplash);

      // Specify typeface
      typeface = Typeface.CreateFromAsset(Assets, "fonts/Ubuntu-Title.ttf");
      txtTitle = FindViewById<TextView>(Resource.Id.txtTitle);
      txtTitle.Typeface = typeface;

      // Get app version
      txtAppInfo = FindViewById<TextView>(Resource.Id.txtAppInfo);
      // The version shown comes from the installed package's VersionName.
      strVersion = Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Android.App.Application.Context.ApplicationContext.PackageName, 0).VersionName;
      txtAppInfo.Text = String.Format("Version {0}\nCopyright © Jordan Ellery\nPowered by Xamarin", strVersion);

      _progressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
      _btnArrivalsDepartures = FindViewById<Button>(Resource.Id.btnArrivalsDepartures);
      _btnArrivalsDepartures.Click += _btnArrivalsDepartures_Click;
      _btnMyFlights = FindViewById<Button>(Resource.Id.btnMyFlights);
      _btnMyFlights.Click += _btnMyFlights_Click;
      _btnMyTrips = FindViewById<Button>(Resource.Id.btnMyTrips);
      _btnSettings = FindViewById<Button>(Resource.Id.btnSettings);
      _btnSettings.Click += _btnSettings_Click;
    }

    /// <summary>
    /// Builds the path ExternalStorageDirectory/Elvevik; CreateDirectory is called only when the
    /// folder is missing.
    /// </summary>
    private void InitializeStorage()
    {
      string strFolder;

      // Create a folder to save error log file(s) during development
      strFolder = System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Elvevik");
      strFolder = System.IO.Path.GetFullPath(strFolder);
      if (!System.IO.Directory.Exists(strFolder))
      {
        System.IO.Directory.CreateDirectory(strFolder);
      }

    }

    private void OpenDatabase()
    {
      string strFilename;
      IElvevikService service;

      // Start time of the database open.
      _tmStarted = DateTime.Now;

      // Create asynchronous database open operation
      strFilename = Path.Combine(this.FilesDir.Path, "Elvevik.db");
      service = new ElvevikService(this.FilesDir.Path);
      // Subscribe before calling OpenDatabase so that the completion event is never raised before
      // a handler exists.
      service.OpenDatabaseCompleted += Svc_OpenDatabaseCompleted;
      service.OpenDatabase(strFilename);

    }

    #endregion

  }
}
