/*
 * Remembers one real-time request and reports whether a matching airline, flight number and
 * departure day arrives within five minutes of it.
 */
using System;

namespace Elvevik
{
	/// <summary>
	/// GetRealTimeFlightInfo parameters. Used for repeat get real time flight info filtering.
	/// </summary>
	class GetRealTimeFlightInfoParms
	{
		const int FlightRealTimeInfoMinIntervalMinutes = 5;

		public GetRealTimeFlightInfoParms (string airlineCode, string flightNumber, DateTime departureDate)
		{
			AirlineCode     = airlineCode;
			FlightNumber    = flightNumber;
			DepartureDate   = departureDate;
			RequestTime     = DateTime.Now;
		}

		public string   AirlineCode     { get; private set; }
		public string   FlightNumber    { get; private set; }
		public DateTime DepartureDate   { get; private set; }
		public DateTime RequestTime     { get; private set; }

		public bool IsRecentRequest (string airlineCode, string flightNumber, DateTime departureDate)
		{
			if (airlineCode == AirlineCode)
			{
				if (flightNumber == FlightNumber)
				{
					if (DepartureDate.Date == departureDate.Date)
					{
						DateTime now = DateTime.Now;
						// Measured from construction with local DateTime.Now, e.g. created at
						// 12:00 it matches until just before 12:05, after which it returns false.
						if ((now - RequestTime).TotalMinutes < FlightRealTimeInfoMinIntervalMinutes)
						{
							return true;
						}
					}
				}
			}
			return false;
		}
	}
}
