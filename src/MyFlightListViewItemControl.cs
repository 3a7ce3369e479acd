/*
 * Draws one row of the user's own flight list from a view model that is either a date separator or
 * a flight card. The first Update inflates the layout and caches the views, with _chkDelete
 * marking that this has happened. Later calls reuse those views, so UpdateFlightInfo resets every
 * label, colour and visibility it may have changed for a previous flight. The card shows the
 * route, status, airline logo, departure and arrival times with delays, and a flight-time bar
 * while the flight is under way. The delete checkbox writes straight back to the current
 * FlightInfo.
 */
using System;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;

using Elvevik.Utility;

namespace Elvevik
{
    class MyFlightListViewItemControl: RelativeLayout
    {
        RelativeLayout _layoutRoot;

        TextView _lblDateIndicator;
        
        CardView _cardViewMyFlight;
        CheckBox _chkDelete;
        TextView _lblFlightNumberAirline;
        TextView _lblStatus;
        /// <summary>
        /// _lblFromToStrikeThru holds the planned route, struck through in red. It is shown only
        /// for diverted flights, above the actual route in _lblFromTo.
        /// </summary>
        TextView _lblFromTo, _lblFromToStrikeThru;

        ImageView _imgLogo;

        TextView _lblDepartureAirport;
        TextView _lblDepartureTime;
        TextView _lblDepartureTimeDelay;
        TextView _lblDepartureTimeType;

        TextView _lblArrivalAirport;
        TextView _lblArrivalTime;
        TextView _lblArrivalTimeDelay;
        TextView _lblArrivalTimeType;

        View _viewSeparator;
        FlightTimeControl _flightTimeCtrl;

        /// <summary>
        /// The flight this row currently shows. The checkbox handler and the logo callback both act
        /// on it, so it must be replaced on every Update.
        /// </summary>
        FlightInfo _flight;

        public MyFlightListViewItemControl(Context ctx) : base(ctx) { }

        public MyFlightListViewItemControl(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public MyFlightListViewItemControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public void Update(FlightInfoViewModel vm, string cacheFolder)
        {
            if (_chkDelete == null)
            {
                Inflate(Context, Resource.Layout.CtrlFlightInfoListViewItem, this);
                _layoutRoot = FindViewById<RelativeLayout>(Resource.Id.layoutRoot);
                // Relies on the layout giving layoutRoot a LayoutTransition. Enabling Changing
                // also animates views that move or resize within it when a child changes.
                _layoutRoot.LayoutTransition.EnableTransitionType(LayoutTransitionType.Changing);
                _lblDateIndicator = FindViewById<TextView>(Resource.Id.lblDateIndicator);
                _cardViewMyFlight = FindViewById<CardView>(Resource.Id.cardViewMyFlight);
                _chkDelete = FindViewById<CheckBox>(Resource.Id.chkDelete);
                _chkDelete.Click += _chkDelete_Click;
                _lblFlightNumberAirline = FindViewById<TextView>(Resource.Id.lblFlightNumberAirline);
                _lblStatus = FindViewById<TextView>(Resource.Id.lblStatus);
                _lblFromToStrikeThru = FindViewById<TextView>(Resource.Id.lblFromToStrikeThru);
                // The strike-through and red colour are set once here because no later step
                // changes them.
                _lblFromToStrikeThru.PaintFlags = (_lblFromToStrikeThru.PaintFlags | PaintFlags.StrikeThruText);
                _lblFromToStrikeThru.SetTextColor(ColorHelper.Red);
                _lblFromTo = FindViewById<TextView>(Resource.Id.lblFromTo);
                _imgLogo = FindViewById<ImageView>(Resource.Id.imgLogo);
                _lblDepartureAirport = FindViewById<TextView>(Resource.Id.lblDepartureAirport);
                _lblDepartureTime = FindViewById<TextView>(Resource.Id.lblDepartureTime);
                _lblDepartureTimeType = FindViewById<TextView>(Resource.Id.lblDepartureTimeType);
                _lblDepartureTimeDelay = FindViewById<TextView>(Resource.Id.lblDepartureTimeDelay);
                _lblArrivalAirport = FindViewById<TextView>(Resource.Id.lblArrivalAirport);
                _lblArrivalTime = FindViewById<TextView>(Resource.Id.lblArrivalTime);
                _lblArrivalTimeType = FindViewById<TextView>(Resource.Id.lblArrivalTimeType);
                _lblArrivalTimeDelay = FindViewById<TextView>(Resource.Id.lblArrivalTimeDelay);
                _viewSeparator = FindViewById<View>(Resource.Id.viewSeparator);
                _flightTimeCtrl = FindViewById<FlightTimeControl>(Resource.Id.flightTimeCtrl);
            }

            _flight = vm.FlightInfo;

            _lblDateIndicator.Visibility = (vm.BehavesAs == FlightInfoViewModel.Behavior.DateSeparator) ? ViewStates.Visible : ViewStates.Gone;
            _cardViewMyFlight.Visibility = (vm.BehavesAs == FlightInfoViewModel.Behavior.FlightInfo) ? ViewStates.Visible : ViewStates.Gone;

            // Separator rows only get their date; every other behavior is drawn as a flight card.
            if (vm.BehavesAs == FlightInfoViewModel.Behavior.DateSeparator) UpdateDateIndicator(vm);
            else UpdateFlightInfo(vm, cacheFolder);
        }

        /// <summary>
        /// Toggles the stored flag rather than reading Checked. The two stay in step because
        /// UpdateFlightInfo sets Checked from the flag, and setting Checked in code raises no
        /// Click.
        /// </summary>
        void _chkDelete_Click(object sender, EventArgs e)
        {
            _flight.SelectedForDeletion = !_flight.SelectedForDeletion;
        }

        void UpdateDateIndicator(FlightInfoViewModel vm)
        {
            // SeparatorDate must have a value for separator rows, since .Value throws otherwise.
            _lblDateIndicator.Text = vm.SeparatorDate.Value.ToString("ddd d MMM");
        }

        void UpdateFlightInfo(FlightInfoViewModel vm, string cacheFolder)
        {
            var fi = vm.FlightInfo;

            // Both are reset from the flight on every call, as the row may have shown another
            // flight before.
            _chkDelete.Visibility = fi.AllowDeletion ? ViewStates.Visible : ViewStates.Gone;
            _chkDelete.Checked = fi.SelectedForDeletion;

            // A non-empty diverted airport code marks a diversion. The diverted airport then
            // replaces the arrival airport for the route, arrival code, arrival time zone and
            // colours below.
            bool isDiverted = !string.IsNullOrEmpty(fi.DivertedAirport.Code);
            FlightAirportInfo destination = isDiverted ? fi.DivertedAirport : fi.ArrivalAirport;

            // For a flight planned from A to B and diverted to C, the struck line reads "A · B"
            // and the line below reads "A · C".
            _lblFromToStrikeThru.Text = string.Format("{0} · {1}", fi.DepartureAirport.City, fi.ArrivalAirport.City);
            _lblFromToStrikeThru.Visibility = isDiverted ? ViewStates.Visible : ViewStates.Gone;
            _lblFromTo.Text = string.Format("{0} · {1}", fi.DepartureAirport.City, destination.City);

            _lblStatus.Text = fi.Status.Status;
            _lblStatus.SetBackgroundColor(fi.Status.StatusBkgColor);
            _lblStatus.SetTextColor(fi.Status.StatusColor);

            _imgLogo.Visibility = string.IsNullOrEmpty(fi.Logo) ? ViewStates.Gone : ViewStates.Visible;
            if (!string.IsNullOrEmpty(fi.Logo))
            {
                // The logo loads asynchronously. The handler must check for an empty result and
                // hide the image, so a failed load shows no broken image. A row reused for another
                // flight ignores a logo that comes for the flight it showed before.
                IElvevikService service = new ElvevikService(cacheFolder);
                // Subscribed before the request starts, so the handler is in place for its result.
                service.GetAirlineLogoCompleted += (sender, e) =>
                {
                    if (_flight != fi)
                        return;
                    bool success = e.Result != null && e.Result.Length > 0;
                    if (success)
                    {
                        Bitmap bmp = BitmapFactory.DecodeByteArray(e.Result, 0, e.Result.Length);
                        _imgLogo.SetImageBitmap(bmp);
                    }
                    _imgLogo.Visibility = success ? ViewStates.Visible : ViewStates.Gone;
                };
                service.GetAirlineLogo(fi.Logo);
            }

            _lblFlightNumberAirline.Text = string.Format("{0} {1} {2}", fi.Code, fi.FlightNumber, fi.Airline);
            
            // Read from the app database on each update, so a changed clock setting shows on the
            // next redraw.
            string timeFormat = ElvevikApp.Database.Use24HourClock ? "HH:mm" : "h:mm tt";

            string departureInfo = "Unknown";
            // The best known time wins: actual, then estimated, then scheduled; with none, the
            // label reads "Unknown". The format is weekday, day, month, year, time and the
            // departure airport's time zone name.
            DateTime? departureTime = fi.DepartureTime.Actual ?? fi.DepartureTime.Estimated ?? fi.DepartureTime.Scheduled;
            if (departureTime != null) departureInfo = string.Format("{0} {1} {2}", departureTime.Value.ToString("ddd d MMM yyyy"), departureTime.Value.ToString(timeFormat), fi.DepartureAirport.TimezoneName);

            _lblDepartureAirport.Text = fi.DepartureAirport.Code;
            _lblDepartureTime.Text = departureInfo;
            // The time type string is shown upper-cased next to the time.
            _lblDepartureTimeType.Text = fi.DepartureTime.Type.ToUpper();
            // Hidden by default on every call, so a reused row drops an old delay badge.
            _lblDepartureTimeDelay.Visibility = ViewStates.Gone;
            // The badge shows only when the delay is strictly greater than the grace minutes; a
            // delay equal to them shows nothing.
            if (fi.Status.DepartureDelayMinutes > FlightStatusInfo.DelayGraceMinutes)
            {
                string departureDelayString = DateTimeHelper.MinutesToHoursAndMins(fi.Status.DepartureDelayMinutes);
                _lblDepartureTimeDelay.Text = fi.DepartureTime.Actual == null ? string.Format("{0} late", departureDelayString) : string.Format("{0} late", departureDelayString);
                _lblDepartureTimeDelay.SetTextColor(ColorHelper.ParseColor("#303030"));
                _lblDepartureTimeDelay.SetBackgroundColor(ColorHelper.Yellow);
                _lblDepartureTimeDelay.Visibility = ViewStates.Visible;
            }

            string arrivalInfo = "Unknown";
            DateTime? arrivalTime = fi.ArrivalTime.Actual ?? fi.ArrivalTime.Estimated ?? fi.ArrivalTime.Scheduled;
            // Arrival uses the same fallback but takes the destination's time zone, which is the
            // diverted airport's when there is one.
            if (arrivalTime != null)  arrivalInfo = string.Format("{0} {1} {2}", arrivalTime.Value.ToString("ddd d MMM yyyy"), arrivalTime.Value.ToString(timeFormat), destination.TimezoneName);

            _lblArrivalAirport.Text = destination.Code;
            // Red marks a diverted arrival; otherwise the dark grey is restored for a reused row.
            _lblArrivalAirport.SetTextColor(isDiverted ? ColorHelper.Red : Color.ParseColor("#404040"));
            _lblArrivalTime.Text = arrivalInfo;
            _lblArrivalTime.SetTextColor(isDiverted ? ColorHelper.Red : Color.ParseColor("#404040"));
            _lblArrivalTimeType.Text = fi.ArrivalTime.Type.ToUpper();
            _lblArrivalTimeDelay.Visibility = ViewStates.Gone;
            if (fi.Status.ArrivalDelayMinutes > FlightStatusInfo.DelayGraceMinutes)
            {
                string arrivalDelayString = DateTimeHelper.MinutesToHoursAndMins(fi.Status.ArrivalDelayMinutes);
                _lblArrivalTimeDelay.Text = fi.ArrivalTime.Actual == null ? string.Format("{0} late", arrivalDelayString) : string.Format("{0} late", arrivalDelayString);
                _lblArrivalTimeDelay.SetTextColor(ColorHelper.ParseColor("#303030"));
                _lblArrivalTimeDelay.SetBackgroundColor(ColorHelper.Yellow);
                _lblArrivalTimeDelay.Visibility = ViewStates.Visible;
            }

            // Both values must be above zero, so the bar appears only while a flight is under way,
            // and FlightTimeControl never divides by a zero total.
            var showFlightProgression = fi.TravelParms.ElapsedFlightTimeMins > 0 && fi.TravelParms.RemainingFlightTimeMins > 0;
            // The separator goes Invisible, keeping its space, while the time control goes Gone.
            _viewSeparator.Visibility = showFlightProgression ? ViewStates.Visible : ViewStates.Invisible;
            _flightTimeCtrl.Visibility = showFlightProgression ? ViewStates.Visible : ViewStates.Gone;
            if (showFlightProgression)
                _flightTimeCtrl.Update(fi.TravelParms.TotalFlightTimeMins, fi.TravelParms.ElapsedFlightTimeMins, fi.TravelParms.RemainingFlightTimeMins);
        }
    }
}
