/*
 * Derives a display status, sub status, delay minutes and badge colors from an AirportFlight's
 * reported status and times, all in the constructor; Canceled and Diverted pass through, while
 * other statuses are replaced by one computed from which times are present.
 */
using System.Linq;

using Android.Graphics;

using Elvevik.Utility;

namespace Elvevik
{
	/// <summary>
	/// Flight status. Computes the flight status from the flight information.
	/// </summary>
	class FlightStatus
	{
		const int DelayGraceMinutes = 10;

		public FlightStatus (AirportFlight flight)
		{
			// Determine the status.
			string status = flight.Status;
			switch (status)
			{
				case "Canceled":
				case "Diverted":
					break;

				default:
					// Times decide the status in order: actual arrival, then actual departure,
					// then scheduled departure; with none of these the reported status is kept.
					if (flight.ActualArrival != null)
					{
						status = "Arrived";
						if (flight.ScheduledArrival != null)
							ArrivalDelayMinutes = (int) (flight.ActualArrival.Value - flight.ScheduledArrival.Value).TotalMinutes;
					}
					else if (flight.ActualDeparture != null)
					{
						status = "En-route";							
						// While en route only one delay is set: arrival delay when estimated and
						// scheduled arrival exist, otherwise departure delay.
						if ((flight.EstimatedArrival != null) && (flight.ScheduledArrival != null))
							ArrivalDelayMinutes = (int) (flight.EstimatedArrival.Value - flight.ScheduledArrival.Value).TotalMinutes;
						else if (flight.ScheduledDeparture != null)
							DepartureDelayMinutes = (int) (flight.ActualDeparture.Value - flight.ScheduledDeparture.Value).TotalMinutes;
					}
					else if (flight.ScheduledDeparture != null)
					{
						status = "Scheduled";
						if (flight.EstimatedDeparture != null)
							DepartureDelayMinutes = (int) (flight.EstimatedDeparture.Value - flight.ScheduledDeparture.Value).TotalMinutes;
					}
					break;
			}

			DisplayStatus    = status;
			// The cast truncates toward zero and the limit is exclusive, e.g. 10.9 minutes late
			// gives 10 and is not delayed, while 11 minutes is.
			bool isDelayed = (ArrivalDelayMinutes > DelayGraceMinutes) || (DepartureDelayMinutes > DelayGraceMinutes);
			DisplaySubStatus = flight.SubStatus;

			Color backgroundColor = ColorHelper.Grey;
			Color textColor       = ColorHelper.Grey;

			// A status not listed, such as a reported one kept for lack of times, stays grey on
			// grey.
			switch (status)
			{
				case "Canceled":
				case "Diverted":
					backgroundColor = ColorHelper.Red;
					textColor = ColorHelper.ParseColor ("#F0F0F0");
					break;

				case "Scheduled":
					backgroundColor = (isDelayed) ? ColorHelper.Yellow : ColorHelper.Grey;
					textColor = ColorHelper.ParseColor ("#404040");
					break;

				case "Departed":
				case "Arrived":
				case "En-route":
					backgroundColor = (isDelayed) ? ColorHelper.Yellow : ColorHelper.Green;
					textColor       = (isDelayed) ? ColorHelper.ParseColor ("#303030") : ColorHelper.ParseColor ("#F0F0F0");
					break;
			}
			BackgroundColor = backgroundColor;
			TextColor       = textColor;
		}

		public string DisplayStatus    { get; private set; }
		public string DisplaySubStatus { get; private set; }
		public Color  BackgroundColor  { get; private set; }
		public Color  TextColor        { get; private set; }
		public int    DepartureDelayMinutes { get; private set; }
		public int    ArrivalDelayMinutes   { get; private set; }
	}
}
