/*
 * Holds a scheduled, estimated and actual time for one side of a flight, any of them null, and
 * picks the most definite one through Type and Effective. FromToken reads the times from flight
 * JSON, FromUpdatedToken merges one update time into a flight's stored times, and Read and Write
 * keep them as tick counts with zero meaning none.
 */
using System;
using System.IO;
using System.Globalization;

using Newtonsoft.Json.Linq;

using Elvevik.Utility;

namespace Elvevik
{
	class FlightTimeInfo
	{
		const string Signature = "fti";
		const int Version = 1;

		FlightTimeInfo() { }

		public FlightTimeInfo (DateTime? scheduledTime, DateTime? estimatedTime, DateTime? actualTime)
		{
			Scheduled = scheduledTime;
			Estimated = estimatedTime;
			Actual    = actualTime;
		}

		public DateTime? Scheduled { get; private set; }
		public DateTime? Estimated { get; private set; }
		public DateTime? Actual    { get; private set; }

		/// <summary>
		/// Actual beats Estimated beats Scheduled; with none set this still reports Scheduled,
		/// while Effective returns null.
		/// </summary>
		public string Type
		{
			get
			{
				if (Actual    != null) return "Actual";
				if (Estimated != null) return "Estimated";
				return "Scheduled";
			}
		}

		public DateTime? Effective
		{
			get
			{
				if (Actual    != null) return Actual;
				if (Estimated != null) return Estimated;
				if (Scheduled != null) return Scheduled;
				return null;
			}
		}

		/// <summary>
		/// Returns a time object with whatever parsed, or null only if a lookup throws.
		/// </summary>
		public static FlightTimeInfo FromToken (JToken token, bool isArrival)
		{
			try
			{
				FlightTimeInfo flightTimeInfo = new FlightTimeInfo();
				const string AirlineFormat = "MM/dd/yyyy HH:mm:ss";
				DateTime time;

				string timestr = JsonHelper.GetProperty (token, (isArrival) ? "scheduledGateArrival" : "scheduledGateDeparture");
				if (timestr == null) timestr = JsonHelper.GetProperty (token, (isArrival) ? "scheduledRunwayArrival" : "scheduledRunwayDeparture");
				// Gate times win and runway times are tried only when the gate property is
				// missing; a value present but not in month/day/year 24-hour form leaves the time
				// null without trying the runway one.
				if ((timestr != null) && DateTime.TryParseExact (timestr, AirlineFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
				{
					flightTimeInfo.Scheduled = time;
				}

				timestr = JsonHelper.GetProperty (token, (isArrival) ? "estimatedGateArrival" : "estimatedGateDeparture");
				if (timestr == null) timestr = JsonHelper.GetProperty (token, (isArrival) ? "estimatedRunwayArrival" : "estimatedRunwayDeparture");
				if ((timestr != null) && DateTime.TryParseExact (timestr, AirlineFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
				{
					flightTimeInfo.Estimated = time;
				}

				timestr = JsonHelper.GetProperty (token, (isArrival) ? "actualGateArrival" : "actualGateDeparture");
				if (timestr == null) timestr = JsonHelper.GetProperty (token, (isArrival) ? "actualRunwayArrival" : "actualRunwayDeparture");
				if ((timestr != null) && DateTime.TryParseExact (timestr, AirlineFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
				{
					flightTimeInfo.Actual = time;
				}

				return flightTimeInfo;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Scheduled is always kept from the stored flight; the update's local time replaces Actual
		/// when its flag reads exactly "True", otherwise Estimated, and an unparsable or missing
		/// time changes nothing.
		/// </summary>
		public static FlightTimeInfo FromUpdatedToken (JToken token, FlightInfo flight, bool isArrival)
		{
			try
			{
				// Don't overwrite information that we already have.
				FlightTimeInfo flightTimeInfo = new FlightTimeInfo ((isArrival) ? flight.ArrivalTime.Scheduled : flight.DepartureTime.Scheduled,
																    (isArrival) ? flight.ArrivalTime.Estimated : flight.DepartureTime.Estimated,
																    (isArrival) ? flight.ArrivalTime.Actual    : flight.DepartureTime.Actual);

				const string AirlineFormat = "MM/dd/yyyy HH:mm:ss";
				DateTime time;
				string timestr = JsonHelper.GetProperty (token, (isArrival) ? "local.arrivalTimeString" : "local.departureTimeString");
				if ((timestr != null) && DateTime.TryParseExact (timestr, AirlineFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
				{
					if (JsonHelper.GetProperty (token, (isArrival) ? "isActualArrival" : "isActualDeparture") == Boolean.TrueString)
					{
						flightTimeInfo.Actual = time;
					}
					else
					{
						flightTimeInfo.Estimated = time;
					}
				}

				return flightTimeInfo;
			}
			catch (Exception)
			{
				// A missing stored time object on the flight, or any other exception, gives null.
				return null;
			}
		}

		public static FlightTimeInfo Read (BinaryReader br)
		{
			try
			{
				// Verify the signature.
				if (!br.ReadString().Equals (Signature)) throw new Exception ("An invalid flight time information signature was detected.");

				// Verify the version.
				int version = br.ReadInt32();
				if (version > Version) throw new Exception ("An unsupported flight time information version was detected.");

				// Read the flight.
				FlightTimeInfo flightTimeInfo = new FlightTimeInfo();
				// Zero ticks stand for null, matching Write, so a stored DateTime.MinValue also
				// reads back as null; only ticks are kept, so the kind reads back as Unspecified.
				long val = br.ReadInt64(); if (val != 0) flightTimeInfo.Scheduled = new DateTime (val);
				val = br.ReadInt64();      if (val != 0) flightTimeInfo.Estimated = new DateTime (val);
				val = br.ReadInt64();      if (val != 0) flightTimeInfo.Actual    = new DateTime (val);
				return flightTimeInfo;
			}
			catch (Exception ex)
			{
				throw new Exception ("An error occured reading a flight time information.", ex);
			}
		}

		public void Write (BinaryWriter bw)
		{
			try
			{
				bw.Write (Signature);
				bw.Write (Version);
				// GetValueOrDefault gives DateTime.MinValue for null, whose Ticks is 0.
				bw.Write (Scheduled.GetValueOrDefault().Ticks);
				bw.Write (Estimated.GetValueOrDefault().Ticks);
				bw.Write (Actual.GetValueOrDefault().Ticks);
			}
			catch (Exception ex)
			{
				throw new Exception ("An error occured writing a flight time information.", ex);
			}
		}

		public FlightTimeInfo Clone()
		{
			// A shallow copy is enough because the three times are value types.
			return (FlightTimeInfo) this.MemberwiseClone();
		}
	}
}
