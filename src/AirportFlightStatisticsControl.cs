/*
 * Shows an airport's arrival and departure counts (on time, delayed, cancelled) and the average
 * delay for each direction. The layout is inflated in the constructor, and eight labels are then
 * filled from an AirportInfo. Arrival and departure statistics are checked separately, so one side
 * can read "N/A" while the other shows numbers.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Elvevik
{
	class AirportFlightStatisticsControl : RelativeLayout
	{
		private TextView _lblOnTimeArrivals;
		private TextView _lblDelayedArrivals;
		private TextView _lblCancelledArrivals;
		private TextView _lblOnTimeDepartures;
		private TextView _lblDelayedDepartures;
		private TextView _lblCancelledDepartures;
		private TextView _lblAvgDelayArrivals;
		private TextView _lblAvgDelayDepartures;

		/// <summary>
		/// This constructor chains to the two-argument one, so every constructor runs Initialize
		/// before Update reads the label fields.
		/// </summary>
		public AirportFlightStatisticsControl(Context context) : 
			this (context, null)
		{
		}

		public AirportFlightStatisticsControl (Context context, IAttributeSet attrs) :
			base (context, attrs)
		{
			Initialize ();
		}

		public AirportFlightStatisticsControl (Context context, IAttributeSet attrs, int defStyleAttr) :
			base (context, attrs, defStyleAttr)
		{
			Initialize ();
		}

		public void Update(AirportInfo info)
		{
			// A null ArrivalStats makes all three arrival counts and the arrival average show
			// "N/A"; departures follow the same rule with DepartureStats.
			_lblOnTimeArrivals.Text = (info.ArrivalStats == null ? "N/A" : info.ArrivalStats.OnTime.ToString());
			_lblDelayedArrivals.Text = (info.ArrivalStats == null ? "N/A" : info.ArrivalStats.Delayed.ToString());
			_lblCancelledArrivals.Text = (info.ArrivalStats == null ? "N/A" : info.ArrivalStats.Cancelled.ToString());

			_lblOnTimeDepartures.Text = (info.DepartureStats == null ? "N/A" : info.DepartureStats.OnTime.ToString());
			_lblDelayedDepartures.Text = (info.DepartureStats == null ? "N/A" : info.DepartureStats.Delayed.ToString());
			_lblCancelledDepartures.Text = (info.DepartureStats == null ? "N/A" : info.DepartureStats.Cancelled.ToString());

			// Average delays get a " min" suffix, so a value of 12 shows as "12 min".
			_lblAvgDelayArrivals.Text = (info.ArrivalStats == null ? 
				"N/A" : string.Format("{0} min", info.ArrivalStats.AvgDelayMinutes));

			_lblAvgDelayDepartures.Text = (info.DepartureStats == null ? 
				"N/A" : string.Format("{0} min", info.DepartureStats.AvgDelayMinutes));
		}

		private void Initialize()
		{
			// Each label is looked up by id in the layout just inflated; an id not in that layout
			// leaves its field null, and Update then throws when it sets that label's text.
			View.Inflate(Context, Resource.Layout.AirportDetailsStatistics, this);

			_lblOnTimeArrivals = FindViewById<TextView>(Resource.Id.OnTimeArrivals);
			_lblDelayedArrivals = FindViewById<TextView>(Resource.Id.DelayedArrivals);
			_lblCancelledArrivals = FindViewById<TextView>(Resource.Id.CancelledArrivals);
			_lblOnTimeDepartures = FindViewById<TextView>(Resource.Id.OnTimeDepartures);
			_lblDelayedDepartures = FindViewById<TextView>(Resource.Id.DelayedDepartures);
			_lblCancelledDepartures = FindViewById<TextView>(Resource.Id.CancelledDepartures);
			_lblAvgDelayArrivals = FindViewById<TextView>(Resource.Id.AvgDelayArrivals);
			_lblAvgDelayDepartures = FindViewById<TextView>(Resource.Id.AvgDelayDepartures);
		}
	}
}
