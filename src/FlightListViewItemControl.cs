/*
 * Draws one row of an airport flight list. Each row is either a date separator, a flight, or a
 * button to load earlier or later flights. The constructors inflate nothing; the first Update
 * inflates the layout and caches the views. Every Update then sets visibility for all row parts,
 * so a reused row shows only what its current item needs. Flight rows read their time format and
 * light-text setting from the app database on each call.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Elvevik
{
    class FlightListViewItemControl: LinearLayout
    {
        LinearLayout _layoutRoot;
        LinearLayout _layoutButton;
        TextView _lblButton;
        TextView _lblDate;
        LinearLayout _layoutTimes;
        View _viewStatus;
        TextView _lblScheduledTime;
        TextView _lblStatusTime;
        LinearLayout _layoutCityFlightNumber;
        TextView _lblCity;
        TextView _lblFlightNumber;

        /// <summary>
        /// The item last passed to Update; the row keeps only this reference.
        /// </summary>
        AirportFlight _flight;

        public FlightListViewItemControl(Context ctx) : base(ctx) { }

        public FlightListViewItemControl(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public FlightListViewItemControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public void Update(AirportFlight flight)
        {
            // _viewStatus is null until the first Update, so it marks whether the layout has been
            // inflated yet.
            if (_viewStatus == null)
            {
                Inflate(Context, Resource.Layout.CtrlFlightListViewItem, this);
                _layoutRoot = FindViewById<LinearLayout>(Resource.Id.layoutRoot);
                _layoutButton = FindViewById<LinearLayout>(Resource.Id.layoutButton);
                _lblButton = FindViewById<TextView>(Resource.Id.lblButton);
                _lblDate = FindViewById<TextView>(Resource.Id.lblDate);
                _layoutTimes = FindViewById<LinearLayout>(Resource.Id.layoutTimes);
                _viewStatus = FindViewById<View>(Resource.Id.viewStatus);
                _lblScheduledTime = FindViewById<TextView>(Resource.Id.lblScheduledTime);
                _lblStatusTime = FindViewById<TextView>(Resource.Id.lblStatusTime);
                _layoutCityFlightNumber = FindViewById<LinearLayout>(Resource.Id.layoutCityFlightNumber);
                _lblCity = FindViewById<TextView>(Resource.Id.lblCity);
                _lblFlightNumber = FindViewById<TextView>(Resource.Id.lblFlightNumber);
            }

            _flight = flight;

            _lblDate.Visibility = _flight.BehavesAs == AirportFlight.Behavior.DateSeparator ? ViewStates.Visible : ViewStates.Gone;
            if (_flight.BehavesAs == AirportFlight.Behavior.DateSeparator)
            {
                // A separator with no date formats DateTime's default value rather than failing.
                _lblDate.Text = _flight.SeparatorDate.GetValueOrDefault().ToString("ddd d MMM");
            }

            _viewStatus.SetBackgroundColor(_flight.StatusColor);
            _viewStatus.Visibility = _flight.BehavesAs == AirportFlight.Behavior.FlightInfo ? ViewStates.Visible : ViewStates.Gone;
            _layoutTimes.Visibility = _flight.BehavesAs == AirportFlight.Behavior.FlightInfo ? ViewStates.Visible : ViewStates.Gone;
            _layoutCityFlightNumber.Visibility = _flight.BehavesAs == AirportFlight.Behavior.FlightInfo ? ViewStates.Visible : ViewStates.Gone;

            if (_flight.BehavesAs == AirportFlight.Behavior.FlightInfo)
            {
                // The 24-hour setting gives times like "14:05"; otherwise times look like "2:05
                // PM", with the designator depending on the current culture.
                string timeFormat = ElvevikApp.Database.Use24HourClock ? "HH:mm" : "h:mm tt";

                DateTime scheduled = _flight.GetScheduledTime();
                _lblScheduledTime.Text = scheduled.ToString(timeFormat);
                // Cleared first so a reused row keeps no old status text when this flight has no
                // status time.
                _lblStatusTime.Text = string.Empty;

                DateTime? statusTime = _flight.GetStatusTime();
                if (statusTime.HasValue)
                {
                    var status = _flight.Status;
                    // Shortened before the check and the format below, so status "Estimated" with
                    // time 14:10 shows "Est 14:10".
                    if (status == "Estimated") status = "Est";

                    // These four statuses show the word alone, with no time.
                    _lblStatusTime.Text = (status == "Scheduled" || status == "Canceled" || status == "Diverted" || status == "Unknown") ? status : string.Format("{0} {1}", status, statusTime.Value.ToString(timeFormat));
                }

                // Arrivals show where the flight comes from; departures show where it goes.
                var city = (_flight.IsArrival ? _flight.OriginCity : _flight.DestinationCity);
                var code = (_flight.IsArrival ? _flight.OriginAirportCode : _flight.DestinationAirportCode);
                _lblCity.Text = string.Format("{0} ({1})", city, code);
                _lblFlightNumber.Text = string.Format("{0} {1} {2}", _flight.Code, _flight.FlightNumber, _flight.Airline);

                string foreColor = "#404040";
                if(ElvevikApp.Database.ShowArrivedDepartedFlightsInLightText)
                {
                    // A flight counts as done once it has an actual arrival (for arrivals) or an
                    // actual departure (for departures), and done flights get grey text.
                    foreColor = ((_flight.IsArrival && _flight.ActualArrival.HasValue) || (!_flight.IsArrival && _flight.ActualDeparture.HasValue)) ? "#909090" : "#404040";
                }
                _lblScheduledTime.SetTextColor(Color.ParseColor(foreColor));
                _lblCity.SetTextColor(Color.ParseColor(foreColor));
            }

            // Only flight rows can show the selected background.
            _layoutRoot.SetBackgroundResource(flight.BehavesAs == AirportFlight.Behavior.FlightInfo && flight.Selected ? Resource.Drawable.CtrlFlightRowBackgroundSelected : Resource.Drawable.CtrlFlightRowBackground);
            _layoutButton.Visibility = (_flight.BehavesAs == AirportFlight.Behavior.GetEarlierFlightsButton || _flight.BehavesAs == AirportFlight.Behavior.GetLaterFlightsButton ? ViewStates.Visible : ViewStates.Gone);
            // The label is set even when the button is hidden; any behavior other than the earlier
            // button reads "later".
            _lblButton.Text = string.Format("Get {0} flights", (_flight.BehavesAs == AirportFlight.Behavior.GetEarlierFlightsButton ? "earlier" : "later"));
        }
    }
}
