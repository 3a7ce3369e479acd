/*
 * Remembers one flight info request and reports whether a new request for the same airline, flight
 * number and calendar day comes within two minutes of it.
 */
using System;

namespace Elvevik
{
	/// <summary>
	/// GetFlightInfo parameters. Used for repeat get flight info filtering.
	/// </summary>
	class GetFlightInfoParms
	{
		const int FlightInfoMinIntervalMinutes = 2;

		public GetFlightInfoParms (string airlineCode, string flightNumber, DateTime departureDate)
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
						// RequestTime is set once at construction, so a request made at 12:00:00
						// counts as recent until just before 12:02:00; string comparisons are
						// case-sensitive.
						if ((now - RequestTime).TotalMinutes < FlightInfoMinIntervalMinutes)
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
