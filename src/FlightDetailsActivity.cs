/*
 * Shows one flight's status, times, gates, live position data and aircraft details, and lets the
 * user refresh it, add it to or remove it from My Flights, or open an airport. A caller sets the
 * static Flight, AirlineLogo and optional UpdatedFlight through InitializeForStarting before
 * starting the screen. OnCreate fills the view from that data and, half a second later, asks
 * ElvevikService for fresh data. Each successful reply becomes _realTimeFlight, which later
 * refreshes, menu checks and My Flights changes prefer over Flight. On leaving, the newest data is
 * published in ReturnedFlightDetails, and the inherited _busyLevel counter blocks actions while a
 * request runs.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Widget;
using Android.Views;
using Newtonsoft.Json;
using Elvevik.Utility;

namespace Elvevik
{
    /// <summary>
    /// The screen is locked to portrait. Because Orientation is listed in ConfigurationChanges,
    /// Android hands orientation changes to the activity instead of recreating it, so the fields
    /// below are kept rather than rebuilt.
    /// </summary>
    [Activity(Label = "",
              ScreenOrientation = ScreenOrientation.Portrait,
              ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation)]
    class FlightDetailsActivity : ElvevikActivity, BottomNavigationView.IOnNavigationItemSelectedListener,
                                                    SwipeRefreshLayout.IOnRefreshListener
    {
        /// <summary>
        /// Static hand-off from the launching screen, set only in InitializeForStarting.
        /// InitializeView reads the title, airports and times from it, so it must be non-null
        /// before OnCreate runs. Refreshes never replace it; they go into _realTimeFlight instead.
        /// </summary>
        public static AirportFlight Flight { get; private set; }
        /// <summary>
        /// Optional refreshed data passed in by the three-argument InitializeForStarting. When it
        /// is non-null, InitializeView draws it over the scheduled view and seeds _realTimeFlight
        /// with it. The two-argument overload clears it to null.
        /// </summary>
        public static FlightInfo UpdatedFlight { get; private set; }
        /// <summary>
        /// Raw image bytes for the airline logo, decoded with BitmapFactory each time the header is
        /// drawn. When it is null, _imgLogo is left as the layout set it.
        /// </summary>
        public static byte[] AirlineLogo { get; private set; }
        /// <summary>
        /// Result handed back to the previous screen. OnCreate resets it to null, and OnBackPressed
        /// sets it to _realTimeFlight, or to a FlightInfo built from Flight when no refreshed data
        /// exists.
        /// </summary>
        public static FlightInfo ReturnedFlightDetails { get; private set; }

        /// <summary>
        /// Id of the last bottom-navigation item picked, starting at the departure tab.
        /// OnNavigationItemSelected stores it first and then derives every card's visibility from
        /// it.
        /// </summary>
        private int _currentView = Resource.Id.menu_departure;
        private RelativeLayout _layoutHeader;
        private TextView _lblFlightNumber;
        private TextView _lblFlightStatus;
        private TextView _lblFlightSubstatus;
        private SwipeRefreshLayout _layoutSwipeRefresh;
        private ImageView _imgLogo;

        /// <summary>
        /// Progress control for total, elapsed and remaining flight time. It is shown only when
        /// refreshed data reports more than zero elapsed minutes.
        /// </summary>
        private FlightTimeControl _flightTimeCtrl;

        /// <summary>
        /// Each CardView groups one tab's labels, and OnNavigationItemSelected switches them
        /// between Visible and Gone.
        /// </summary>
        private CardView _cardViewDepartureTimeAndGate;
        private TextView _lblDepartureAirportCode;
        private TextView _lblDepartureAirportCity;
        private TextView _lblDepartureAirportCountry;
        private TextView _lblDepartureAirportName;
        private TextView _lblScheduledDepartureTime;
        private TextView _lblDepartureTimeType;
        private TextView _lblDepartureTimeOnly;
        private TextView _lblDepartureTimeZone;
        private TextView _lblDepartureTimeAmPm;
        private TextView _lblDepartureTerminal;
        private TextView _lblDepartureGate;

        private CardView _cardViewArrivalTimeAndGate;
        private TextView _lblArrivalAirportCode;
        private TextView _lblArrivalAirportCity;
        private TextView _lblArrivalAirportCountry;
        private TextView _lblArrivalAirportName;
        private TextView _lblScheduledArrivalTime;
        private TextView _lblArrivalTimeType;
        private TextView _lblArrivalTimeOnly;
        private TextView _lblArrivalTimeZone;
        private TextView _lblArrivalTimeAmPm;
        private TextView _lblArrivalTerminal;
        private TextView _lblArrivalGateLegend;
        private TextView _lblArrivalGate;

        private CardView _cardViewFlightParms;
        private TextView _lblCallSign;
        private TextView _lblBearing;
        private TextView _lblHeading;
        private TextView _lblPhase;
        private TextView _lblLatitude;
        private TextView _lblLongitude;
        private TextView _lblSpeed;
        private TextView _lblAltitude;
        private TextView _lblVRate;
        private TextView _lblDistanceTotal;
        private TextView _lblDistanceFlown;
        private TextView _lblDistanceRemaining;

        private CardView _cardViewAircraftInfo;
        private TextView _lblTailNumber;
        private TextView _lblModel;
        private TextView _lblTransponder;
        private TextView _lblOwner;
        private TextView _lblConstructionNumber;
        private TextView _lblModelNumber;
        private TextView _lblSeries;
        private TextView _lblEngines;
        private TextView _lblDateFirstFlight;
        private TextView _lblDateRegistered;
        private TextView _lblDateDelivered;
        private ImageView _imgAircraft;

        private BottomNavigationView _navBar;

        // Refresh data...
        private TextView _lblLastUpdated;
        /// <summary>
        /// Set when the last refresh failed. While it is true, CheckLastRefreshElapsedTime leaves
        /// the label and the status message alone, so the warning stays on screen. Every completed
        /// refresh clears it before checking the result.
        /// </summary>
        private bool _errorGettingFlightInfo;
        /// <summary>
        /// Newest FlightInfo, from a successful refresh or from the UpdatedFlight passed in, and
        /// null until one of those arrives. Every action that needs the current flight uses it
        /// first and otherwise builds a FlightInfo from the static Flight.
        /// </summary>
        private FlightInfo _realTimeFlight;
        /// <summary>
        /// Time the last refresh completed, whether it succeeded or failed. The default
        /// DateTime.MinValue means no refresh has completed yet, and the "Updated" label is not
        /// touched until this changes.
        /// </summary>
        private DateTime _lastRefresh;
        /// <summary>
        /// Options menu kept from OnPrepareOptionsMenu, so that RefreshFlight can hide the add and
        /// remove items outside the menu callbacks.
        /// </summary>
        private IMenu _menu;

        /// <summary>
        /// Call this before starting the screen when only scheduled data is known. It clears
        /// UpdatedFlight so that a value left from an earlier launch is not drawn again.
        /// </summary>
        public static void InitializeForStarting(byte[] airlineLogo, AirportFlight flight)
        {
            FlightDetailsActivity.AirlineLogo = airlineLogo;
            FlightDetailsActivity.Flight = flight;
            FlightDetailsActivity.UpdatedFlight = null;
        }

        /// <summary>
        /// Call this before starting the screen when refreshed data already exists. InitializeView
        /// then shows flightInfo over the scheduled data, and the first refresh starts from it.
        /// </summary>
        public static void InitializeForStarting(byte[] airlineLogo, AirportFlight flight, FlightInfo flightInfo)
        {
            FlightDetailsActivity.AirlineLogo = airlineLogo;
            FlightDetailsActivity.Flight = flight;
            FlightDetailsActivity.UpdatedFlight = flightInfo;
        }

        /// <summary>
        /// The content view must be set before InitializeView looks up its views.
        /// ReturnedFlightDetails is cleared so that the previous screen can only receive a value
        /// set by this visit's OnBackPressed.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            this.SupportActionBar.SetBackgroundDrawable(new ColorDrawable(ElvevikApp.BackgroundColor));

            this.SetContentView(Resource.Layout.FlightDetailsLayout);

            this.InitializeTTS();

            this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            this.SupportActionBar.SetDisplayShowHomeEnabled(true);

            ReturnedFlightDetails = null;

            this.InitializeView();

            return;
        }

        /// <summary>
        /// Android runs this before the menu shows and again after each InvalidateOptionsMenu call,
        /// which is how UpdateMyFlightsMenuItem refreshes the menu. Of the add and remove items,
        /// exactly one ends up visible, chosen by whether the current flight is already stored in
        /// My Flights.
        /// </summary>
        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            // Load the menu structure
            if (menu.Size() == 0)
            {
                // Inflating only into an empty menu keeps repeated prepares from adding the same
                // items a second time.
                this.MenuInflater.Inflate(Resource.Menu.my_flights_add_remove_menu, menu);
            }

            _menu = menu;        // Save for future reference...

            // This is the same choice the Add and Remove actions make, so the database lookup
            // tests the same flight those actions would store or delete.
            FlightInfo flightInfo = (_realTimeFlight == null ? new FlightInfo(FlightDetailsActivity.Flight) : _realTimeFlight);
            bool flightFoundInMyFlights = ElvevikApp.Database.IsFlightInMyFlights(flightInfo);

            // Decide if we need to enable "add to my flights" or "remove from my flights"...
            IMenuItem menuItem = menu.FindItem(Resource.Id.action_add_to_my_flights);
            if (menuItem != null)
            {
                menuItem.SetVisible(!flightFoundInMyFlights);
            }
            menuItem = menu.FindItem(Resource.Id.action_remove_from_my_flights);
            if (menuItem != null)
            {
                menuItem.SetVisible(flightFoundInMyFlights);
            }

            return (true);
        }

        /// <summary>
        /// Home is the action-bar up arrow enabled in OnCreate. It goes through OnBackPressed so
        /// that the result is published the same way as for the hardware back key.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    this.OnBackPressed();
                    return (true);

                case Resource.Id.action_add_to_my_flights:
                    this.AddToMyFlights();
                    return (true);

                case Resource.Id.action_remove_from_my_flights:
                    this.RemoveFromMyFlights();
                    return (true);

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// Publishes the current flight before Finish, so the caller can read the refreshed data
        /// after this screen closes. The up arrow and airport taps also reach this method.
        /// </summary>
        public override void OnBackPressed()
        {
            // Return the current flight information (refreshed)...
            FlightDetailsActivity.ReturnedFlightDetails = (_realTimeFlight == null ? new FlightInfo(FlightDetailsActivity.Flight) : _realTimeFlight);
            this.Finish();
        }

        #region BottomNavigationView.IOnNavigationItemSelectedListener Implementation

        /// <summary>
        /// The departure tab shows both the departure and the arrival cards, the flight-data tab
        /// shows only the parameters card, and the aircraft tab shows only the aircraft card. An id
        /// that matches none of these hides all four cards. Returning true lets the bar mark the
        /// item as selected.
        /// </summary>
        bool BottomNavigationView.IOnNavigationItemSelectedListener.OnNavigationItemSelected(IMenuItem item)
        {
            _currentView = item.ItemId;

            _cardViewDepartureTimeAndGate.Visibility = _currentView == Resource.Id.menu_departure ? ViewStates.Visible : ViewStates.Gone;
            _cardViewArrivalTimeAndGate.Visibility = _currentView == Resource.Id.menu_departure ? ViewStates.Visible : ViewStates.Gone;
            _cardViewFlightParms.Visibility = _currentView == Resource.Id.menu_flightdata ? ViewStates.Visible : ViewStates.Gone;
            _cardViewAircraftInfo.Visibility = _currentView == Resource.Id.menu_aircraft ? ViewStates.Visible : ViewStates.Gone;

            return (true);
        }

        #endregion

        #region SwipeRefreshLayout.IOnRefreshListener Implementation

        /// <summary>
        /// Clears the pull-to-refresh spinner at once. The request's own progress is shown by
        /// ShowProgressBar inside RefreshFlight, which also turns the pull away if a refresh is
        /// already running.
        /// </summary>
        public void OnRefresh()
        {
            // Since we're refreshing, stop showing the refresh icon...
            _layoutSwipeRefresh.Refreshing = false;

            this.RefreshFlight();
            return;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Tapping any airport label leaves this screen and pushes that airport onto
        /// ElvevikApp.AirportStack for the airports screen to show.
        /// </summary>
        private void OnAirportClicked(object sender, EventArgs e)
        {
            // Taps are ignored while a refresh is running, in the same way as the menu actions.
            if (_busyLevel != 0)
            {
                return;
            }

            // Go back to the Airports screen...
            this.OnBackPressed();

            // Build the destination airport (Scheduled or Diverted)...
            Airport destinationAirport = new Airport(FlightDetailsActivity.Flight.DestinationAirportName,
                                                     FlightDetailsActivity.Flight.DestinationCity,
                                                     FlightDetailsActivity.Flight.DestinationCountry,
                                                     FlightDetailsActivity.Flight.DestinationAirportCode);

            // When the latest refresh reports a diversion, the diverted airport replaces the
            // scheduled destination for arrival-label taps. Without refreshed data, only the
            // scheduled destination is available.
            if (_realTimeFlight != null && !string.IsNullOrEmpty(_realTimeFlight.DivertedAirport.Code))
            {
                destinationAirport = new Airport(_realTimeFlight.DivertedAirport.Name,
                                                 _realTimeFlight.DivertedAirport.City,
                                                 _realTimeFlight.DivertedAirport.Country,
                                                 _realTimeFlight.DivertedAirport.Code);
            }

            // All eight airport labels share this handler, so the sender decides which airport is
            // used. The four departure labels map to the origin, and any other label maps to the
            // destination chosen above.
            TextView textView = (TextView)sender;
            Airport airport;

            if (textView == _lblDepartureAirportCode ||
                textView == _lblDepartureAirportCity ||
                textView == _lblDepartureAirportCountry ||
                textView == _lblDepartureAirportName)
            {
                airport = new Airport(FlightDetailsActivity.Flight.OriginAirportName,
                                      FlightDetailsActivity.Flight.OriginCity,
                                      FlightDetailsActivity.Flight.OriginCountry,
                                      FlightDetailsActivity.Flight.OriginAirportCode);
            }
            else
            {
                airport = destinationAirport;
            }

            // Browse to this airport...if needed, add to "My Airports" first...
            if (ElvevikApp.Database.AddAirportsIBrowseToMyAirports)
            {
                // When this user setting is on, the browsed airport is also saved to My Airports
                // before it is pushed.
                ElvevikApp.Database.AddAirport(airport);
            }

            // OnBackPressed has already called Finish, but Finish only marks the activity to
            // close, so this line still runs and leaves the airport on the shared stack.
            ElvevikApp.AirportStack.Push(airport);
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Binds every view and wires the click and navigation listeners. It then draws the
        /// scheduled data, overlays any passed-in refreshed data, starts the "Updated" label loop
        /// and schedules the first refresh. It reads Flight directly, so Flight must already be
        /// set.
        /// </summary>
        private void InitializeView()
        {
            AirportFlight flight = FlightDetailsActivity.Flight;

            this.Title = string.Format("{0} {1}", flight.Code, flight.FlightNumber);
            this.SupportActionBar.Subtitle = FlightDetailsActivity.Flight.Airline;

            _layoutSwipeRefresh = this.FindViewById<SwipeRefreshLayout>(Resource.Id.layoutSwipeRefresh);
            _layoutSwipeRefresh.SetOnRefreshListener(this);

            _layoutHeader = this.FindViewById<RelativeLayout>(Resource.Id.layoutHeader);
            _lblFlightNumber = this.FindViewById<TextView>(Resource.Id.lblFlightNumber);
            _lblFlightStatus = this.FindViewById<TextView>(Resource.Id.lblFlightStatus);
            _lblFlightSubstatus = this.FindViewById<TextView>(Resource.Id.lblFlightSubstatus);
            _imgLogo = this.FindViewById<ImageView>(Resource.Id.imgLogo);

            _flightTimeCtrl = this.FindViewById<FlightTimeControl>(Resource.Id.flighttimectrl);

            _cardViewDepartureTimeAndGate = this.FindViewById<CardView>(Resource.Id.cardviewDeparture);
            _lblDepartureAirportCode = this.FindViewById<TextView>(Resource.Id.lblDepartureAirportCode);
            // Every airport label on both cards gets the same click handler, which tells the
            // labels apart by sender.
            _lblDepartureAirportCode.Click += OnAirportClicked;
            _lblDepartureAirportCity = this.FindViewById<TextView>(Resource.Id.lblDepartureAirportCity);
            _lblDepartureAirportCity.Click += OnAirportClicked;
            _lblDepartureAirportCountry = this.FindViewById<TextView>(Resource.Id.lblDepartureAirportCountry);
            _lblDepartureAirportCountry.Click += OnAirportClicked;
            _lblDepartureAirportName = this.FindViewById<TextView>(Resource.Id.lblDepartureAirportName);
            _lblDepartureAirportName.Click += OnAirportClicked;
            _lblScheduledDepartureTime = this.FindViewById<TextView>(Resource.Id.lblScheduledDepartureTime);
            _lblDepartureTimeType = this.FindViewById<TextView>(Resource.Id.lblDepartureTimeType);
            _lblDepartureTimeOnly = this.FindViewById<TextView>(Resource.Id.lblDepartureTimeOnly);
            _lblDepartureTimeZone = this.FindViewById<TextView>(Resource.Id.lblDepartureTimeZone);
            _lblDepartureTimeAmPm = this.FindViewById<TextView>(Resource.Id.lblDepartureTimeAmPm);
            _lblDepartureTerminal = this.FindViewById<TextView>(Resource.Id.lblDepartureTerminal);
            _lblDepartureGate = this.FindViewById<TextView>(Resource.Id.lblDepartureGate);

            _cardViewArrivalTimeAndGate = this.FindViewById<CardView>(Resource.Id.cardviewArrival);
            _lblArrivalAirportCode = this.FindViewById<TextView>(Resource.Id.lblArrivalAirportCode);
            _lblArrivalAirportCode.Click += OnAirportClicked;
            _lblArrivalAirportCity = this.FindViewById<TextView>(Resource.Id.lblArrivalAirportCity);
            _lblArrivalAirportCity.Click += OnAirportClicked;
            _lblArrivalAirportCountry = this.FindViewById<TextView>(Resource.Id.lblArrivalAirportCountry);
            _lblArrivalAirportCountry.Click += OnAirportClicked;
            _lblArrivalAirportName = this.FindViewById<TextView>(Resource.Id.lblArrivalAirportName);
            _lblArrivalAirportName.Click += OnAirportClicked;
            _lblScheduledArrivalTime = this.FindViewById<TextView>(Resource.Id.lblScheduledArrivalTime);
            _lblArrivalTimeType = this.FindViewById<TextView>(Resource.Id.lblArrivalTimeType);
            _lblArrivalTimeOnly = this.FindViewById<TextView>(Resource.Id.lblArrivalTimeOnly);
            _lblArrivalTimeZone = this.FindViewById<TextView>(Resource.Id.lblArrivalTimeZone);
            _lblArrivalTimeAmPm = this.FindViewById<TextView>(Resource.Id.lblArrivalTimeAmPm);
            _lblArrivalTerminal = this.FindViewById<TextView>(Resource.Id.lblArrivalTerminal);
            _lblArrivalGateLegend = this.FindViewById<TextView>(Resource.Id.lblArrivalGateLegend);
            _lblArrivalGate = this.FindViewById<TextView>(Resource.Id.lblArrivalGate);

            _cardViewFlightParms = this.FindViewById<CardView>(Resource.Id.cardviewFlightParms);
            _lblCallSign = this.FindViewById<TextView>(Resource.Id.lblCallSign);
            _lblBearing = this.FindViewById<TextView>(Resource.Id.lblBearing);
            _lblHeading = this.FindViewById<TextView>(Resource.Id.lblHeading);
            _lblPhase = this.FindViewById<TextView>(Resource.Id.lblPhase);
            _lblLatitude = this.FindViewById<TextView>(Resource.Id.lblLatitude);
            _lblLongitude = this.FindViewById<TextView>(Resource.Id.lblLongitude);
            _lblSpeed = this.FindViewById<TextView>(Resource.Id.lblSpeed);
            _lblAltitude = this.FindViewById<TextView>(Resource.Id.lblAltitude);
            _lblVRate = this.FindViewById<TextView>(Resource.Id.lblVRate);
            _lblDistanceTotal = this.FindViewById<TextView>(Resource.Id.lblDistanceTotal);
            _lblDistanceFlown = this.FindViewById<TextView>(Resource.Id.lblDistanceFlown);
            _lblDistanceRemaining = this.FindViewById<TextView>(Resource.Id.lblDistanceRemaining);

            _cardViewAircraftInfo = this.FindViewById<CardView>(Resource.Id.cardviewAircraftInfo);
            _lblTailNumber = this.FindViewById<TextView>(Resource.Id.lblTailNumber);
            _lblModel = this.FindViewById<TextView>(Resource.Id.lblModel);
            _lblModelNumber = this.FindViewById<TextView>(Resource.Id.lblModelNumber);
            _lblTransponder = this.FindViewById<TextView>(Resource.Id.lblTransponder);
            _lblOwner = this.FindViewById<TextView>(Resource.Id.lblOwner);
            _lblConstructionNumber = this.FindViewById<TextView>(Resource.Id.lblConstructionNumber);
            _lblEngines = this.FindViewById<TextView>(Resource.Id.lblEngines);
            _lblSeries = this.FindViewById<TextView>(Resource.Id.lblSeries);
            _lblDateFirstFlight = this.FindViewById<TextView>(Resource.Id.lblDateFirstFlight);
            _lblDateRegistered = this.FindViewById<TextView>(Resource.Id.lblDateRegistered);
            _lblDateDelivered = this.FindViewById<TextView>(Resource.Id.lblDateDelivered);
            _imgAircraft = this.FindViewById<ImageView>(Resource.Id.imgAircraft);

            _lblLastUpdated = this.FindViewById<TextView>(Resource.Id.lblLastUpdated);

            _navBar = this.FindViewById<BottomNavigationView>(Resource.Id.navbar);
             // The navigation menu is inflated in code, and then this activity becomes its
             // listener.
             _navBar.InflateMenu(Resource.Menu.flight_details_menu);
           _navBar.SetOnNavigationItemSelectedListener(this);
            int[] colors = new int[] { Color.White, Color.Orange };
            // States are matched in order and paired index for index with colors: enabled and not
            // checked (a minus sign negates an attribute) gives white, and enabled and checked
            // gives orange.
            var states = new int[][] { new int[] { Android.Resource.Attribute.StateEnabled, -Android.Resource.Attribute.StateChecked }, new int[] { Android.Resource.Attribute.StateEnabled, Android.Resource.Attribute.StateChecked } };
            _navBar.ItemTextColor = new ColorStateList(states, colors);
            _navBar.ItemIconTintList = new ColorStateList(states, colors);

            // The scheduled data is drawn first so that every label has a value. UpdateFlightInfo
            // then overwrites most of those labels when refreshed data was passed in.
            Update(flight);

            // Was flight detail refreshed before returning from showing the map?
            if (FlightDetailsActivity.UpdatedFlight != null)
            {
                _realTimeFlight = FlightDetailsActivity.UpdatedFlight;
                this.UpdateFlightInfo(_realTimeFlight);
            }

            // Started here and left running until the activity finishes. It changes nothing on
            // screen until the first refresh sets _lastRefresh.
            this.CheckLastRefreshElapsedTime();
            this.UpdateMyFlightsMenuItem();

            // Delay load of flight information until the above code has finished
            //  after half a second...
            IElvevikService svc = new ElvevikService(this.FilesDir.Path);
            // When the pause completes, the handler starts the first refresh through the same path
            // that pull-to-refresh uses, including its busy check.
            svc.OnPauseCompleted += (object sender, ElvevikServiceResponse<int> userData) =>
            {
                this.RefreshFlight();
                return;
            };

            svc.Pause(500, 0);

            return;
        }

        /// <summary>
        /// Every half second, rewrites the "Updated ..." label from _lastRefresh, until the
        /// screen finishes.
        /// </summary>
        private async void CheckLastRefreshElapsedTime()
        {
            // This is async void, so nothing awaits it. Each await resumes on the UI thread's
            // context, which is why the loop can set _lblLastUpdated directly. IsFinishing is only
            // checked between delays.
            while (!IsFinishing)
            {
                await Task.Delay(500);

                if (_lastRefresh > DateTime.MinValue)
                {
                    string updatedText = string.Format("Updated {0}",
                                                       DateTimeHelper.GetTimeDifferenceDescription(_lastRefresh, DateTime.Now));

                    // The label is written only when its text changes and the last refresh
                    // succeeded, so the clock does not clear a warning from a failed refresh. Each
                    // rewrite also hides whatever status message is showing.
                    if (_lblLastUpdated.Text != updatedText && !_errorGettingFlightInfo)
                    {
                        this.HideStatusMessage();
                        _lblLastUpdated.Text = updatedText;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the header and both airport cards from the scheduled AirportFlight alone, taking
        /// the status text and colors from FlightStatusInfo.FromFlight. The flight-data and
        /// aircraft cards stay as the layout set them until refreshed data arrives.
        /// </summary>
        private void Update(AirportFlight flight)
        {
            FlightStatusInfo flightStatus = FlightStatusInfo.FromFlight(flight);

            _lblFlightStatus.Text = flightStatus.Status;
            _lblFlightSubstatus.Text = flightStatus.SubStatus;

            // An empty substatus is removed from the layout with Gone, so no blank gap is left
            // under the status.
            _lblFlightSubstatus.Visibility = (string.IsNullOrEmpty(flightStatus.SubStatus) ? ViewStates.Gone : ViewStates.Visible);

            _layoutHeader.SetBackgroundColor(flightStatus.StatusBkgColor);
            _lblFlightStatus.SetTextColor(flightStatus.StatusColor);
            _lblFlightSubstatus.SetTextColor(flightStatus.StatusColor);
            _lblFlightNumber.SetTextColor(flightStatus.StatusColor);

            _lblFlightNumber.Text = string.Format("{0} {1}", flight.Code, flight.FlightNumber);

            if (FlightDetailsActivity.AirlineLogo != null)
            {
                // The logo is decoded again on every header redraw rather than cached.
                Bitmap bitmapLogo = BitmapFactory.DecodeByteArray(FlightDetailsActivity.AirlineLogo, 0, FlightDetailsActivity.AirlineLogo.Length);
                _imgLogo.SetImageBitmap(bitmapLogo);
            }

            this.UpdateDepartureInfo(flight);
            this.UpdateArrivalInfo(flight);

            return;
        }

        /// <summary>
        /// Fills the departure card from scheduled data, shifting each time by OriginTimezoneOffset
        /// seconds before it is shown.
        /// </summary>
        private void UpdateDepartureInfo(AirportFlight flight)
        {
            _lblDepartureAirportCode.Text = flight.OriginAirportCode;
            _lblDepartureAirportCity.Text = flight.OriginCity;
            _lblDepartureAirportCountry.Text = flight.OriginCountry;
            _lblDepartureAirportName.Text = flight.OriginAirportName;

            string timeText = null;
            // The long format keeps AM/PM inline for the scheduled line. The large time further
            // down switches to a shorter format and puts AM/PM in its own label.
            string timeFormat = (ElvevikApp.Database.Use24HourClock ? "HH:mm" : "h:mm tt");

            if (flight.ScheduledDeparture != null)
            {
                // Example: a scheduled 14:00 with an offset of 7200 becomes 16:00. In 12-hour mode
                // it reads as 4:00 PM after the day and date, followed by the zone name.
                DateTime dtDepart = ((DateTime)flight.ScheduledDeparture).AddSeconds(flight.OriginTimezoneOffset);
                timeText = string.Format("{0} {1} {2}",
                                         dtDepart.ToString("ddd d MMM yyyy"),
                                         dtDepart.ToString(timeFormat),
                                         flight.OriginTimezoneName);
            }

            _lblScheduledDepartureTime.Text = timeText;

            // The type label defaults to SCHEDULED. An actual time overrides an estimate, and an
            // estimate overrides the schedule. When all three are null, the time shows a grey N/A
            // and the AM/PM and zone labels are emptied.
            string actualType = "SCHEDULED";
            DateTime? actualTime = flight.ScheduledDeparture;

            if (flight.ActualDeparture != null)
            {
                actualType = "ACTUAL";
                actualTime = flight.ActualDeparture;
            }
            else if (flight.EstimatedDeparture != null)
            {
                actualType = "ESTIMATED";
                actualTime = flight.EstimatedDeparture;
            }

            // Apply the location offset to make it local time...
            if (actualTime != null)
            {
                actualTime = ((DateTime)actualTime).AddSeconds(flight.OriginTimezoneOffset);
            }

            _lblDepartureTimeType.Text = actualType;

            timeFormat = (ElvevikApp.Database.Use24HourClock ? "HH:mm" : "h:mm");
            _lblDepartureTimeOnly.Text = (actualTime == null ? "N/A" : string.Format("{0}", ((DateTime)actualTime).ToString(timeFormat)));
            _lblDepartureTimeOnly.SetTextColor(Color.ParseColor(actualTime == null ? "#A0A0A0" : "#303030"));
            // Example: 16:05 in 12-hour mode shows "4:05" in the time label and the current
            // culture's PM designator here. In 24-hour mode the time shows "16:05" and this label
            // is empty.
            _lblDepartureTimeAmPm.Text = (actualTime == null || ElvevikApp.Database.Use24HourClock ? string.Empty : ((DateTime)actualTime).ToString("tt"));
            _lblDepartureTimeZone.Text = (actualTime == null ? string.Empty : flight.OriginTimezoneName);

            string originTerminal = flight.OriginTerminal;

            if (string.IsNullOrEmpty(originTerminal))
            {
                originTerminal = "N/A";
            }

            _lblDepartureTerminal.Text = originTerminal;
            // The color is tested against the original value, so a missing terminal shows a grey
            // N/A while a real one shows dark text. The gate below follows the same rule.
            _lblDepartureTerminal.SetTextColor(Color.ParseColor(string.IsNullOrEmpty(flight.OriginTerminal) ? "#A0A0A0" : "#303030"));

            string originGate = flight.OriginGate;

            if (string.IsNullOrEmpty(originGate))
            {
                originGate = "N/A";
            }

            _lblDepartureGate.Text = originGate;
            _lblDepartureGate.SetTextColor(Color.ParseColor(string.IsNullOrEmpty(flight.OriginGate) ? "#A0A0A0" : "#303030"));

            return;
        }

        /// <summary>
        /// Mirror of UpdateDepartureInfo for the destination, using DestTimezoneOffset and the
        /// destination fields, with a baggage belt added to the gate label.
        /// </summary>
        private void UpdateArrivalInfo(AirportFlight flight)
        {
            _lblArrivalAirportCode.Text = flight.DestinationAirportCode;
            _lblArrivalAirportCity.Text = flight.DestinationCity;
            _lblArrivalAirportCountry.Text = flight.DestinationCountry;
            _lblArrivalAirportName.Text = flight.DestinationAirportName;

            string timeText = null;
            string timeFormat = (ElvevikApp.Database.Use24HourClock ? "HH:mm" : "h:mm tt");

            if (flight.ScheduledArrival != null)
            {
                DateTime dtArrival = ((DateTime)flight.ScheduledArrival).AddSeconds(flight.DestTimezoneOffset);
                timeText = string.Format("{0} {1} {2}",
                                         dtArrival.ToString("ddd d MMM yyyy"),
                                         dtArrival.ToString(timeFormat),
                                         flight.DestTimezoneName);
            }

            _lblScheduledArrivalTime.Text = timeText;

            string actualType = "SCHEDULED";
            DateTime? actualTime = flight.ScheduledArrival;

            if (flight.ActualArrival != null)
            {
                actualType = "ACTUAL";
                actualTime = flight.ActualArrival;
            }
            else if (flight.EstimatedArrival != null)
            {
                actualType = "ESTIMATED";
                actualTime = flight.EstimatedArrival;
            }

            // Apply the location offset to make it local time...
            if (actualTime != null)
            {
                actualTime = ((DateTime)actualTime).AddSeconds(flight.DestTimezoneOffset);
            }

            _lblArrivalTimeType.Text = actualType;

            timeFormat = (ElvevikApp.Database.Use24HourClock ? "HH:mm" : "h:mm");
            _lblArrivalTimeOnly.Text = (actualTime == null ? "N/A" : string.Format("{0}", ((DateTime)actualTime).ToString(timeFormat)));
            _lblArrivalTimeOnly.SetTextColor(Color.ParseColor(actualTime == null ? "#A0A0A0" : "#303030"));
            _lblArrivalTimeAmPm.Text = (actualTime == null || ElvevikApp.Database.Use24HourClock ? string.Empty : ((DateTime)actualTime).ToString("tt"));
            _lblArrivalTimeZone.Text = (actualTime == null ? string.Empty : flight.DestTimezoneName);

            string destinationTerminal = flight.DestinationTerminal;

            if (string.IsNullOrEmpty(destinationTerminal))
            {
                destinationTerminal = "N/A";
            }

            _lblArrivalTerminal.Text = destinationTerminal;
            _lblArrivalTerminal.SetTextColor(Color.ParseColor(string.IsNullOrEmpty(flight.DestinationTerminal) ? "#A0A0A0" : "#303030"));
            // The legend and the value change together: when a belt is known, the gate label holds
            // both the gate and the belt.
            _lblArrivalGateLegend.Text = string.IsNullOrEmpty(flight.DestinationBaggage) ? "GATE" : "GATE · BELT";

            string destinationGate = flight.DestinationGate;

            if (string.IsNullOrEmpty(destinationGate))
            {
                destinationGate = "N/A";
            }
            if (!string.IsNullOrEmpty(flight.DestinationBaggage))
            {
                // Example: gate B12 with belt 5 gives "B12·5". No gate with belt 5 gives "N/A·5",
                // which stays grey because the color below tests DestinationGate alone.
                destinationGate = string.Format("{0}·{1}", destinationGate, flight.DestinationBaggage);
            }

            _lblArrivalGate.Text = destinationGate;
            _lblArrivalGate.SetTextColor(Color.ParseColor(string.IsNullOrEmpty(flight.DestinationGate) ? "#A0A0A0" : "#303030"));

            return;
        }

        /// <summary>
        /// Redraws the whole screen from refreshed data: the header from flightInfo.Status, the
        /// flight-time control, and all four cards. InitializeView calls it for passed-in data, and
        /// the completion handler calls it after each successful refresh.
        /// </summary>
        private void UpdateFlightInfo(FlightInfo flightInfo)
        {
            _lblFlightStatus.Text = flightInfo.Status.Status;
            _lblFlightSubstatus.Text = flightInfo.Status.SubStatus;
            _lblFlightSubstatus.Visibility = (string.IsNullOrEmpty(flightInfo.Status.SubStatus) ? ViewStates.Gone : ViewStates.Visible);

            _layoutHeader.SetBackgroundColor(flightInfo.Status.StatusBkgColor);
            _lblFlightStatus.SetTextColor(flightInfo.Status.StatusColor);
            _lblFlightSubstatus.SetTextColor(flightInfo.Status.StatusColor);
            _lblFlightNumber.SetTextColor(flightInfo.Status.StatusColor);

            _lblFlightNumber.Text = string.Format("{0} {1}", flightInfo.Code, flightInfo.FlightNumber);

            if (FlightDetailsActivity.AirlineLogo != null)
            {
                Bitmap bitmapLogo = BitmapFactory.DecodeByteArray(FlightDetailsActivity.AirlineLogo, 0, FlightDetailsActivity.AirlineLogo.Length);
                _imgLogo.SetImageBitmap(bitmapLogo);
            }

            // At zero or fewer elapsed minutes, the control is hidden and its Update call is
            // skipped.
            bool showFlightTimeControl = (flightInfo.TravelParms.ElapsedFlightTimeMins > 0 ? true : false);
            _flightTimeCtrl.Visibility = (showFlightTimeControl ? ViewStates.Visible : ViewStates.Gone);

            if (showFlightTimeControl)
            {
                _flightTimeCtrl.Update(flightInfo.TravelParms.TotalFlightTimeMins,
                                       flightInfo.TravelParms.ElapsedFlightTimeMins,
                                       flightInfo.TravelParms.RemainingFlightTimeMins);
            }

            this.UpdateDepartureInfo(flightInfo);
            this.UpdateArrivalInfo(flightInfo);
            this.UpdateFlightData(flightInfo);
            this.UpdateAircraftInfo(flightInfo);

            return;
        }

        /// <summary>
        /// Refreshed-data version of the departure card. Times are used as given, with no offset
        /// added. Only the code and city airport labels are rewritten, so the country and name keep
        /// what the AirportFlight overload set.
        /// </summary>
        private void UpdateDepartureInfo(FlightInfo flightInfo)
        {
            _lblDepartureAirportCode.Text = flightInfo.DepartureAirport.Code;
            _lblDepartureAirportCity.Text = flightInfo.DepartureAirport.City;

            string timeText = null;
            string timeFormat = (ElvevikApp.Database.Use24HourClock ? "HH:mm" : "h:mm tt");

            if (flightInfo.DepartureTime.Scheduled != null)
            {
                timeText = string.Format("{0} {1} {2}",
                                         ((DateTime)flightInfo.DepartureTime.Scheduled).ToString("ddd d MMM yyyy"),
                                         ((DateTime)flightInfo.DepartureTime.Scheduled).ToString(timeFormat),
                                         flightInfo.DepartureAirport.TimezoneName);
            }

            _lblScheduledDepartureTime.Text = timeText;

            string actualType = "SCHEDULED";
            DateTime? actualTime = flightInfo.DepartureTime.Scheduled;

            if (flightInfo.DepartureTime.Actual != null)
            {
                actualType = "ACTUAL";
                actualTime = flightInfo.DepartureTime.Actual;
            }
            else if (flightInfo.DepartureTime.Estimated != null)
            {
                actualType = "ESTIMATED";
                actualTime = flightInfo.DepartureTime.Estimated;
            }

            _lblDepartureTimeType.Text = actualType;

            timeFormat = (ElvevikApp.Database.Use24HourClock ? "HH:mm" : "h:mm");
            _lblDepartureTimeOnly.Text = (actualTime == null ? "N/A" : string.Format("{0}", ((DateTime)actualTime).ToString(timeFormat)));
            _lblDepartureTimeOnly.SetTextColor(Color.ParseColor(actualTime == null ? "#A0A0A0" : "#303030"));
            _lblDepartureTimeAmPm.Text = (actualTime == null || ElvevikApp.Database.Use24HourClock ? string.Empty : ((DateTime)actualTime).ToString("tt"));
            _lblDepartureTimeZone.Text = (actualTime == null ? string.Empty : flightInfo.DepartureAirport.TimezoneName);

            // An empty terminal or gate becomes a grey N/A through SetLabelTextAutoNa.
            FlightDetailsActivity.SetLabelTextAutoNa(_lblDepartureTerminal, flightInfo.DepartureAirport.Terminal);
            FlightDetailsActivity.SetLabelTextAutoNa(_lblDepartureGate, flightInfo.DepartureAirport.Gate);

            return;
        }

        /// <summary>
        /// A non-empty DivertedAirport.Code marks a diversion. The diverted airport then supplies
        /// the arrival labels, the actual-time zone name, the terminal, the gate and the belt in
        /// place of ArrivalAirport.
        /// </summary>
        private void UpdateArrivalInfo(FlightInfo flightInfo)
        {
            bool isDiverted = (string.IsNullOrEmpty(flightInfo.DivertedAirport.Code) ? false : true);
            FlightAirportInfo arrivalInfo = (isDiverted ? flightInfo.DivertedAirport : flightInfo.ArrivalAirport);

            _lblArrivalAirportCode.Text = arrivalInfo.Code;
            _lblArrivalAirportCity.Text = arrivalInfo.City;
            _lblArrivalAirportCountry.Text = arrivalInfo.Country;
            _lblArrivalAirportName.Text = arrivalInfo.Name;

            // Diverted labels are turned red here, and a later refresh without a diversion turns
            // them back.
            if (isDiverted)
            {
                // Red text marks the four airport labels as the diverted destination.
                _lblArrivalAirportCode.Text = flightInfo.DivertedAirport.Code;
                _lblArrivalAirportCode.SetTextColor(ColorHelper.Red);
                _lblArrivalAirportCity.Text = flightInfo.DivertedAirport.City;
                _lblArrivalAirportCity.SetTextColor(ColorHelper.Red);
                _lblArrivalAirportCountry.Text = flightInfo.DivertedAirport.Country;
                _lblArrivalAirportCountry.SetTextColor(ColorHelper.Red);
                _lblArrivalAirportName.Text = flightInfo.DivertedAirport.Name;
                _lblArrivalAirportName.SetTextColor(ColorHelper.Red);
            }
            else
            {
                _lblArrivalAirportCode.SetTextColor(Color.ParseColor("#303030"));
                _lblArrivalAirportCity.SetTextColor(Color.ParseColor("#303030"));
                _lblArrivalAirportCountry.SetTextColor(Color.ParseColor("#303030"));
                _lblArrivalAirportName.SetTextColor(Color.ParseColor("#303030"));
            }

            string timeText = null;
            string timeFormat = (ElvevikApp.Database.Use24HourClock ? "HH:mm" : "h:mm tt");

            // The scheduled line keeps ArrivalAirport's zone name even when the flight is
            // diverted, while the zone label for the actual time below uses arrivalInfo.
            if (flightInfo.ArrivalTime.Scheduled != null)
            {
                timeText = string.Format("{0} {1} {2}",
                                         ((DateTime)flightInfo.ArrivalTime.Scheduled).ToString("ddd d MMM yyyy"),
                                         ((DateTime)flightInfo.ArrivalTime.Scheduled).ToString(timeFormat),
                                         flightInfo.ArrivalAirport.TimezoneName);
            }

            _lblScheduledArrivalTime.Text = timeText;

            string actualType = "SCHEDULED";
            DateTime? actualTime = flightInfo.ArrivalTime.Scheduled;

            if (flightInfo.ArrivalTime.Actual != null)
            {
                actualType = "ACTUAL";
                actualTime = flightInfo.ArrivalTime.Actual;
            }
            else if (flightInfo.ArrivalTime.Estimated != null)
            {
                actualType = "ESTIMATED";
                actualTime = flightInfo.ArrivalTime.Estimated;
            }

            _lblArrivalTimeType.Text = actualType;

            timeFormat = (ElvevikApp.Database.Use24HourClock ? "HH:mm" : "h:mm");
            _lblArrivalTimeOnly.Text = (actualTime == null ? "N/A" : string.Format("{0}", ((DateTime)actualTime).ToString(timeFormat)));
            _lblArrivalTimeOnly.SetTextColor(Color.ParseColor(actualTime == null ? "#A0A0A0" : "#303030"));
            _lblArrivalTimeAmPm.Text = (actualTime == null || ElvevikApp.Database.Use24HourClock ? string.Empty : ((DateTime)actualTime).ToString("tt"));
            _lblArrivalTimeZone.Text = (actualTime == null ? string.Empty : arrivalInfo.TimezoneName);

            FlightDetailsActivity.SetLabelTextAutoNa(_lblArrivalTerminal, arrivalInfo.Terminal);

            // Applies the same gate-and-belt rule as the AirportFlight overload, using
            // arrivalInfo.
            _lblArrivalGateLegend.Text = string.IsNullOrEmpty(arrivalInfo.Baggage) ? "GATE" : "GATE · BELT";

            string destinationGate = arrivalInfo.Gate;

            if (string.IsNullOrEmpty(destinationGate))
            {
                destinationGate = "N/A";
            }
            if (!string.IsNullOrEmpty(arrivalInfo.Baggage))
            {
                destinationGate = string.Format("{0}·{1}", destinationGate, arrivalInfo.Baggage);
            }

            _lblArrivalGate.Text = destinationGate;
            _lblArrivalGate.SetTextColor(Color.ParseColor(string.IsNullOrEmpty(arrivalInfo.Gate) ? "#A0A0A0" : "#303030"));

            return;
        }

        /// <summary>
        /// Fills the flight-data card. Numeric text is parsed and shown with two decimals. Speed,
        /// altitude and vertical rate appear only between actual departure and actual arrival,
        /// while distances appear from actual departure onward. Anything not shown becomes a grey
        /// N/A.
        /// </summary>
        private void UpdateFlightData(FlightInfo flightInfo)
        {
            FlightDetailsActivity.SetLabelTextAutoNa(_lblCallSign, flightInfo.TravelParms.CallSign);

            double temp;
            string formattedText = null;

            if (!string.IsNullOrEmpty(flightInfo.TravelParms.Bearing))
            {
                // TryParse uses the current culture, so text it cannot read leaves N/A. Example:
                // "123.456" becomes "123.46" where "." is the decimal separator.
                if (double.TryParse(flightInfo.TravelParms.Bearing, out temp))
                {
                    formattedText = temp.ToString("0.00");
                }
            }

            FlightDetailsActivity.SetLabelTextAutoNa(_lblBearing, formattedText);

            formattedText = null;

            if (!string.IsNullOrEmpty(flightInfo.TravelParms.Heading))
            {
                if (double.TryParse(flightInfo.TravelParms.Heading, out temp))
                {
                    formattedText = temp.ToString("0.00");
                }
            }

            FlightDetailsActivity.SetLabelTextAutoNa(_lblHeading, formattedText);
            FlightDetailsActivity.SetLabelTextAutoNa(_lblPhase, flightInfo.TravelParms.Phase);

            formattedText = null;

            if (!string.IsNullOrEmpty(flightInfo.TravelParms.Latitude))
            {
                if (double.TryParse(flightInfo.TravelParms.Latitude, out temp))
                {
                    formattedText = temp.ToString("0.00");
                }
            }

            FlightDetailsActivity.SetLabelTextAutoNa(_lblLatitude, formattedText);

            formattedText = null;

            if (!string.IsNullOrEmpty(flightInfo.TravelParms.Longitude))
            {
                if (double.TryParse(flightInfo.TravelParms.Longitude, out temp))
                {
                    formattedText = temp.ToString("0.00");
                }
            }

            FlightDetailsActivity.SetLabelTextAutoNa(_lblLongitude, formattedText);

            formattedText = null;

            // Show Actual once flight has taken off...
            if (flightInfo.DepartureTime.Actual != null)
            {
                // But stop showing when we've landed...
                if (flightInfo.ArrivalTime.Actual == null)
                {
                    // Speed also needs SpeedMph above zero, even when metric units display
                    // SpeedKph. The int cast truncates the shown value to a whole number.
                    if (flightInfo.TravelParms.SpeedMph > 0)
                    {
                        formattedText = (ElvevikApp.Database.UseMetricUnits ?
                                         string.Format("{0} kph", (int)flightInfo.TravelParms.SpeedKph) :
                                         string.Format("{0} mph", (int)flightInfo.TravelParms.SpeedMph));
                    }
                }
            }

            FlightDetailsActivity.SetLabelTextAutoNa(_lblSpeed, formattedText);

            formattedText = null;

            // Show Actual once flight has taken off...
            if (flightInfo.DepartureTime.Actual != null)
            {
                // But stop showing when we've landed...
                if (flightInfo.ArrivalTime.Actual == null)
                {
                    // Unlike speed, altitude has no zero check, so an airborne flight that reports
                    // 0 shows "0 ft" or "0 m".
                    formattedText = (ElvevikApp.Database.UseMetricUnits ?
                                     string.Format("{0} m", (int)flightInfo.TravelParms.AltitudeMeters) :
                                     string.Format("{0} ft", (int)flightInfo.TravelParms.AltitudeFt));
                }
            }

            FlightDetailsActivity.SetLabelTextAutoNa(_lblAltitude, formattedText);

            formattedText = null;

            // Show Actual once flight has taken off...
            if (flightInfo.DepartureTime.Actual != null)
            {
                // But stop showing when we've landed...
                if (flightInfo.ArrivalTime.Actual == null)
                {
                    // VrateMps is already a whole number in metric mode. Imperial mode multiplies
                    // by 3.28 and the cast truncates toward zero: 5 m/s gives 16.4, shown as "16
                    // ft/Sec", and -3 m/s gives -9.84, shown as "-9 ft/Sec".
                    int adjustedVrate = (ElvevikApp.Database.UseMetricUnits ?
                                         flightInfo.TravelParms.VrateMps : (int)(flightInfo.TravelParms.VrateMps * 3.28));

                    formattedText = (ElvevikApp.Database.UseMetricUnits ?
                                     string.Format("{0} m/Sec", adjustedVrate) :
                                     string.Format("{0} ft/Sec", adjustedVrate));
                }
            }

            FlightDetailsActivity.SetLabelTextAutoNa(_lblVRate, formattedText);

            formattedText = null;

            // Show Distance Total once flight has taken off...
            if (flightInfo.DepartureTime.Actual != null)
            {
                // Only the actual departure time is tested here, so the three distance labels stay
                // filled after landing.
                formattedText = (ElvevikApp.Database.UseMetricUnits ?
                                 string.Format("{0} km", flightInfo.KmTotal) :
                                 string.Format("{0} mi", flightInfo.MilesTotal));
            }

            FlightDetailsActivity.SetLabelTextAutoNa(_lblDistanceTotal, formattedText);

            formattedText = null;

            // Show Flown once flight has taken off...
            if (flightInfo.DepartureTime.Actual != null)
            {
                formattedText = (ElvevikApp.Database.UseMetricUnits ?
                                 string.Format("{0} km", flightInfo.KmFlown) :
                                 string.Format("{0} mi", flightInfo.MilesFlown));
            }

            FlightDetailsActivity.SetLabelTextAutoNa(_lblDistanceFlown, formattedText);

            formattedText = null;

            // Show Remaining once flight has taken off...
            if (flightInfo.DepartureTime.Actual != null)
            {
                formattedText = (ElvevikApp.Database.UseMetricUnits ?
                                 string.Format("{0} km", flightInfo.KmRemaining) :
                                 string.Format("{0} mi", flightInfo.MilesRemaining));
            }

            FlightDetailsActivity.SetLabelTextAutoNa(_lblDistanceRemaining, formattedText);

            return;
        }

        /// <summary>
        /// Fills the aircraft card. A DateTime.MinValue date or an engine count of zero is treated
        /// as unknown and shows N/A. Dates use the current culture's short date format.
        /// </summary>
        private void UpdateAircraftInfo(FlightInfo flightInfo)
        {
            FlightDetailsActivity.SetLabelTextAutoNa(_lblTailNumber, flightInfo.TailNumber);
            FlightDetailsActivity.SetLabelTextAutoNa(_lblModel, flightInfo.Model);
            _lblModel.Selected = true;      // Enable fading label for this TextView (in case the value is long)...

            FlightDetailsActivity.SetLabelTextAutoNa(_lblTransponder, flightInfo.AircraftInfo.AdsHex);
            FlightDetailsActivity.SetLabelTextAutoNa(_lblOwner, flightInfo.AircraftInfo.Airline);
            FlightDetailsActivity.SetLabelTextAutoNa(_lblConstructionNumber, flightInfo.AircraftInfo.ConstructionNumber);
            FlightDetailsActivity.SetLabelTextAutoNa(_lblModelNumber, flightInfo.AircraftInfo.ModelNumber);

            SetLabelTextAutoNa(_lblSeries, flightInfo.AircraftInfo.Series);

            string formattedText = null;

            if (flightInfo.AircraftInfo.JetEngines > 0)
            {
                formattedText = flightInfo.AircraftInfo.JetEngines.ToString();
            }

            FlightDetailsActivity.SetLabelTextAutoNa(_lblEngines, formattedText);

            formattedText = null;

            if (flightInfo.AircraftInfo.DateFirstFlight != DateTime.MinValue)
            {
                formattedText = flightInfo.AircraftInfo.DateFirstFlight.ToShortDateString();
            }

            FlightDetailsActivity.SetLabelTextAutoNa(_lblDateFirstFlight, formattedText);

            formattedText = null;

            if (flightInfo.AircraftInfo.DateRegistered != DateTime.MinValue)
            {
                formattedText = flightInfo.AircraftInfo.DateRegistered.ToShortDateString();
            }

            FlightDetailsActivity.SetLabelTextAutoNa(_lblDateRegistered, formattedText);

            formattedText = null;

            if (flightInfo.AircraftInfo.DateDelivered != DateTime.MinValue)
            {
                formattedText = flightInfo.AircraftInfo.DateDelivered.ToShortDateString();
            }

            FlightDetailsActivity.SetLabelTextAutoNa(_lblDateDelivered, formattedText);

            // Try download the aircraft image...
            string airlineCode = flightInfo.AircraftInfo.ImgAirlineCode;
            string aircraftType = flightInfo.AircraftInfo.ImgAircraftType;

            // The image is requested only when both the airline code and the aircraft type are
            // known. Otherwise the current image stays as it is.
            if (!string.IsNullOrEmpty(airlineCode) && !string.IsNullOrEmpty(aircraftType))
            {
                // A new service is created on each call, so each refresh starts its own download.
                IElvevikService svc = new ElvevikService(this.FilesDir.Path);

                svc.GetAircraftImageCompleted += (object sender, ElvevikServiceResponse<byte[]> e) =>
                {
                    // Were we successful? If so, show the aircraft image...
                    if (e.Success && e.Result != null)
                    {
                        // A failed or empty reply skips this block and leaves the previous image
                        // in place.
                        Bitmap bitmapImage = BitmapFactory.DecodeByteArray(e.Result, 0, e.Result.Length);
                        _imgAircraft.SetImageBitmap(bitmapImage);
                    }
                };

                svc.GetAircraftImage(airlineCode, aircraftType);
            }
        }

        /// <summary>
        /// Starts one refresh request. While the busy counter is non-zero, a toast and a spoken
        /// message turn the request away. Otherwise the counter goes up here and only comes down in
        /// Svc_GetFlightUpdatedInfoCompleted, which is what unlocks the screen's actions again.
        /// </summary>
        private void RefreshFlight()
        {
            string message = null;

            // Aready updating flight info?
            if (_busyLevel != 0)
            {
                message = "Hang on - I'm busy!";
                Toast.MakeText(this, message, ToastLength.Short).Show();

                this.Say(message, "English");
                return;
            }

            // We're busy now...
            _busyLevel++;
            this.ShowProgressBar(true);

            // Can't interact with Add/Remove icons until we're done...
            HideMyFlightsAddRemoveMenuItems();

            IElvevikService svc = new ElvevikService(this.FilesDir.Path);
            // Sends the newest data known here, falling back to a FlightInfo built from the
            // scheduled flight.
            FlightInfo flightInfo = (_realTimeFlight == null ? new FlightInfo(Flight) : _realTimeFlight);

            this.ShowStatusMessage(StatusMessageType.Informational, "Updating flight information...");
            // The handler is subscribed per request on a fresh service and detaches itself from
            // the sender when it runs.
            svc.GetFlightUpdatedInfoCompleted += Svc_GetFlightUpdatedInfoCompleted;
            svc.GetFlightUpdatedInfo(flightInfo);
        }

        /// <summary>
        /// Saves the current flight to My Flights, then invalidates the menu so that
        /// OnPrepareOptionsMenu swaps the add item for remove. It is turned away while a refresh is
        /// running.
        /// </summary>
        private void AddToMyFlights()
        {
            string message = null;

            // Aready updating flight info?
            if (_busyLevel != 0)
            {
                message = "Hang on - I'm busy!";
                Toast.MakeText(this, message, ToastLength.Short).Show();

                this.Say(message, "English");
                return;
            }

            FlightInfo flightInfo = (_realTimeFlight == null ? new FlightInfo(Flight) : _realTimeFlight);
            ElvevikApp.Database.AddMyFlight(flightInfo);

            this.UpdateMyFlightsMenuItem();

            message = string.Format("{0} {1} added to My Flights",
                                       flightInfo.Code,
                                       flightInfo.FlightNumber);

            this.ShowStatusMessage(StatusMessageType.Success, message);

            return;
        }

        /// <summary>
        /// Inverse of AddToMyFlights: it deletes the stored copy, after which the menu shows the
        /// add item again.
        /// </summary>
        private void RemoveFromMyFlights()
        {
            string message = null;

            // Aready updating flight info?
            if (_busyLevel != 0)
            {
                message = "Hang on - I'm busy!";
                Toast.MakeText(this, message, ToastLength.Short).Show();

                this.Say(message, "English");
                return;
            }

            FlightInfo flightInfo = (_realTimeFlight == null ? new FlightInfo(Flight) : _realTimeFlight);
            ElvevikApp.Database.RemoveMyFlight(flightInfo);

            this.UpdateMyFlightsMenuItem();

            message = string.Format("{0} {1} removed from My Flights",
                                       flightInfo.Code,
                                       flightInfo.FlightNumber);

            this.ShowStatusMessage(StatusMessageType.Success, message);

            return;
        }

        private void UpdateMyFlightsMenuItem()
        {
            // InvalidateOptionsMenu makes Android prepare the menu again, which reruns
            // OnPrepareOptionsMenu and its visibility choice.
            this.InvalidateOptionsMenu();
        }

        /// <summary>
        /// Used by every card. Null or empty text becomes "N/A", and the color is chosen from the
        /// final text, so an input that is literally "N/A" is also grey.
        /// </summary>
        private static void SetLabelTextAutoNa(TextView textView, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                text = "N/A";
            }

            textView.Text = text;
            textView.SetTextColor(Color.ParseColor(text == "N/A" ? "#A0A0A0" : "#303030"));
        }

        // Called during flight refresh to prevent user from clicking Add/Remove during update...
        private void HideMyFlightsAddRemoveMenuItems()
        {
            // These items stay hidden until the menu is next prepared, which the refresh
            // completion handler triggers through UpdateMyFlightsMenuItem.
            IMenuItem menuItem = _menu.FindItem(Resource.Id.action_add_to_my_flights);
            if (menuItem != null)
            {
                menuItem.SetVisible(false);
            }
            menuItem = _menu.FindItem(Resource.Id.action_remove_from_my_flights);
            if (menuItem != null)
            {
                menuItem.SetVisible(false);
            }
        }

        #endregion

        #region ElvevikService Event Handlers

        /// <summary>
        /// Runs when a refresh finishes, whether it succeeded or not. The busy counter, progress
        /// bar, status message and subscription are reset first, so a failure still unlocks the
        /// screen. On failure, _realTimeFlight is kept and a warning is shown. On success, the
        /// reply becomes _realTimeFlight, every card is redrawn, and the stored copy is updated
        /// when the flight is in My Flights.
        /// </summary>
        private void Svc_GetFlightUpdatedInfoCompleted(object sender, ElvevikServiceResponse<FlightInfo> e)
        {
            // Set even on failure. In that case _errorGettingFlightInfo, set further down, keeps
            // the clock loop from overwriting the warning.
            _lastRefresh = DateTime.Now;
            _errorGettingFlightInfo = false;         // Let the auto-refresh thread know we're not in error...

            _busyLevel--;
            this.ShowProgressBar(false);
            // This first invalidation brings back the add or remove item that RefreshFlight hid.
            // The second one below re-checks My Flights against the new data.
            this.UpdateMyFlightsMenuItem();
            this.HideStatusMessage();

            ((IElvevikService)sender).GetFlightUpdatedInfoCompleted -= Svc_GetFlightUpdatedInfoCompleted;

            // Either an unsuccessful reply or a reply that carries error text counts as a failure.
            if (!e.Success || !string.IsNullOrEmpty(e.Error))
            {
                // Lost our internet connection?
                this.ShowStatusMessage(StatusMessageType.Warning, e.Error);
                _errorGettingFlightInfo = true;     // Let the auto-refresh thread know we have an error...
                return;
            }

            _realTimeFlight = e.Result;
            this.UpdateFlightInfo(_realTimeFlight);
            this.UpdateMyFlightsMenuItem();

            // If part of My Flights, peristently update the stored information, too...
            if (ElvevikApp.Database.IsFlightInMyFlights(_realTimeFlight))
            {
                ElvevikApp.Database.UpdateMyFlight(_realTimeFlight);
            }

            return;
        }

        #endregion
    }
}
