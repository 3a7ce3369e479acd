/*
 * Holds a flight's identity, airports, times, status and travelled distance, and moves it to and
 * from a binary record. It is built from an AirportFlight, shifting times by each airport's offset
 * and deriving status through FlightStatusInfo.FromStatus, or rebuilt by FromUpdatedJson, which
 * accepts an update only for the same flight id and airport codes, merges its times into the
 * stored ones and recomputes status and distances. Read and Write move a signature, a version and
 * then the fields in one fixed order, nested objects through their own Read and Write, so both
 * methods must change together.
 */
using System;
using System.IO;

using Android.Graphics;

using Newtonsoft.Json.Linq;

using Elvevik.Utility;

namespace Elvevik
{
	class FlightInfo
	{
		/// <summary>
		/// Write puts Signature and Version first and Read checks them; version 2 added the
		/// diverted airport at the end of the record.
		/// </summary>
		const string Signature = "fi";
		const int Version = 2;

		FlightInfo() { }

		public FlightInfo (AirportFlight flight)
		{
			// A null FlightId never matches in FromUpdatedJson, so updates are refused until the
			// caller assigns the id.
			FlightId = null;
			Code	 = flight.Code;
			Airline  = flight.Airline;
			Logo     = flight.Logo;
			FlightNumber  = flight.FlightNumber;
			TailNumber   = flight.AircraftRegistration;
			Model   = flight.AircraftModel;

			DepartureAirport = new FlightAirportInfo (flight.OriginAirportCode, flight.OriginAirportName, flight.OriginCity, flight.OriginCountry, flight.OriginGate, flight.OriginTerminal, flight.OriginBaggage, flight.OriginTimezoneName);
			// Each known time is shifted by the origin offset in seconds, so an offset of 7200
			// turns 10:00 into 12:00; a missing time stays null so FlightTimeInfo can tell it
			// apart from a real one.
			var scheduledDepartureTime = flight.ScheduledDeparture; if (scheduledDepartureTime != null) scheduledDepartureTime = scheduledDepartureTime.Value.AddSeconds (flight.OriginTimezoneOffset);
			var estimatedDepartureTime = flight.EstimatedDeparture; if (estimatedDepartureTime != null) estimatedDepartureTime = estimatedDepartureTime.Value.AddSeconds (flight.OriginTimezoneOffset);
			var actualDepartureTime    = flight.ActualDeparture;    if    (actualDepartureTime != null) actualDepartureTime    = actualDepartureTime.Value.AddSeconds    (flight.OriginTimezoneOffset);
			DepartureTime    = new FlightTimeInfo (scheduledDepartureTime, estimatedDepartureTime, actualDepartureTime);
			ArrivalAirport   = new FlightAirportInfo (flight.DestinationAirportCode, flight.DestinationAirportName, flight.DestinationCity, flight.DestinationCountry, flight.DestinationGate, flight.DestinationTerminal, flight.DestinationBaggage, flight.DestTimezoneName);
			var scheduledArrivalTime = flight.ScheduledArrival; if (scheduledArrivalTime != null) scheduledArrivalTime = scheduledArrivalTime.Value.AddSeconds (flight.DestTimezoneOffset);
			var estimatedArrivalTime = flight.EstimatedArrival; if (estimatedArrivalTime != null) estimatedArrivalTime = estimatedArrivalTime.Value.AddSeconds (flight.DestTimezoneOffset);
			var actualArrivalTime    = flight.ActualArrival;    if    (actualArrivalTime != null) actualArrivalTime    = actualArrivalTime.Value.AddSeconds    (flight.DestTimezoneOffset);
			ArrivalTime      = new FlightTimeInfo (scheduledArrivalTime, estimatedArrivalTime, actualArrivalTime);

			// Must follow the two time assignments, since status is derived from them; if
			// flight.Status is null, FromStatus returns null and Status stays null.
			Status = FlightStatusInfo.FromStatus (flight.Status, DepartureTime, ArrivalTime);
			// Travel parameters start from empty JSON, with the flag true only when the flight
			// already has an actual arrival; aircraft details also start from empty input.
			TravelParms = AircraftTravelParms.FromJson (String.Empty, flight.ActualArrival != null);
			AircraftInfo = AircraftInfo.FromHtml (String.Empty, String.Empty);
			// An empty airport marks a flight that was not diverted, the same value Read gives
			// version 1 records.
			DivertedAirport = new FlightAirportInfo();
		}

		public string           FlightId         { get; set; }
		public string           Code             { get; private set; }
		public string           Airline          { get; private set; }
		public string           Logo             { get; private set; }
		public string           FlightNumber     { get; private set; }
		public string           TailNumber       { get; set; }
        public string           Model            { get; private set; }
		public int              KmTotal          { get; private set; }
		public int              KmFlown          { get; private set; }
		public int              KmRemaining      { get; private set; }
		public int              MilesTotal       { get; private set; }
		public int              MilesFlown       { get; private set; }
		public int              MilesRemaining   { get; private set; }
		public FlightAirportInfo    DepartureAirport { get; private set; }
		public FlightTimeInfo       DepartureTime    { get; private set; }
		public FlightAirportInfo    ArrivalAirport   { get; private set; }
		public FlightAirportInfo    DivertedAirport  { get; private set; }
		public FlightTimeInfo       ArrivalTime      { get; private set; }
		public FlightStatusInfo     Status           { get; private set; }
		public AircraftTravelParms  TravelParms      { get; set; }
		public AircraftInfo         AircraftInfo     { get; set; }
		/// <summary>
		/// Selected, AllowDeletion and SelectedForDeletion are not part of Write, so after Read
		/// they are false.
		/// </summary>
		public bool             Selected         { get; set; }
		public bool             AllowDeletion    { get; set; }
		public bool             SelectedForDeletion { get; set; }

		/// <summary>
		/// Changes the airport objects in place; an instance returned by FromUpdatedJson holds the
		/// same airport objects as the flight it was built from, so both see the change.
		/// </summary>
		public void UpdateTerminalsAndGates (string departureTerminal, string departureGate, string arrivalTerminal, string arrivalGate)
		{
			DepartureAirport.UpdateTerminalAndGate (departureTerminal, departureGate);
			ArrivalAirport.UpdateTerminalAndGate (arrivalTerminal, arrivalGate);
		}

		/// <summary>
		/// Returns a new FlightInfo, or null in two ways: with exception set when something throws,
		/// and with exception null when the update is for another flight or lacks a usable status.
		/// The passed flight is not modified.
		/// </summary>
		public static FlightInfo FromUpdatedJson (string json, FlightInfo flight, out Exception exception)
		{
			exception = null;
			try
			{
				JToken rootToken = JObject.Parse (json);
				rootToken = rootToken.SelectToken ("data");

				// Ensure its the same flight and airports.
				string flightId = JsonHelper.GetProperty (rootToken, "flightId");
				// Both ids must be present and equal; a stored null id or any differing id
				// discards the update, and the two airport checks below work the same way.
				if ((flightId == null) || (flightId != flight.FlightId)) return null;
				string departureAirport = JsonHelper.GetProperty (rootToken, "airports.departure.fsCode");
				if ((departureAirport == null) || (departureAirport != flight.DepartureAirport.Code)) return null;
				string destinationAirport = JsonHelper.GetProperty (rootToken, "airports.arrival.fsCode");
				if ((destinationAirport == null) || (destinationAirport != flight.ArrivalAirport.Code)) return null;

				// Get the flight times.
				JToken token = rootToken.SelectToken ("operationalTimes");
				// Each side starts from the stored times and only replaces the estimated or actual
				// value the update carries; a null result makes FromStatus fail below, dropping
				// the update.
				FlightTimeInfo departureTime = FlightTimeInfo.FromUpdatedToken (token, flight, isArrival:false);
				FlightTimeInfo arrivalTime = FlightTimeInfo.FromUpdatedToken (token, flight, isArrival:true);

				// Get the flight status. If we don't have one, then the flight information is invalid.
				string status = JsonHelper.GetProperty (rootToken, "statusName");
				// A missing statusName makes FromStatus return null, which rejects the update; the
				// status is then recomputed from the merged times, not taken as given.
				FlightStatusInfo statusInfo = FlightStatusInfo.FromStatus (status, departureTime, arrivalTime);
				if (statusInfo == null) return null;

				// Build a diverted airport if we have one.
				FlightAirportInfo divertedArpt = new FlightAirportInfo();
				JToken divertedArptToken = rootToken.SelectToken ("airports.diverted");
				if (divertedArptToken != null)
				{
					divertedArpt = FlightAirportInfo.FromToken (divertedArptToken, null, null, null);
					// The sub status becomes from/to text naming the original destination and the
					// diverted code, only when a code is present.
					if (!String.IsNullOrEmpty (divertedArpt.Code)) statusInfo.SetDivertedAirportCode (destinationAirport, divertedArpt.Code);
				}

				// Get the progress distance.
				string kmStr = JsonHelper.GetProperty (rootToken, "miniTracker.totalKilometers");
				// km is reused for the flown value; TryParse resets it to 0 on failure, so a bad
				// flown string cannot carry over the total.
				double km = 0;
				int kmTotal = 0;
				if (!String.IsNullOrEmpty (kmStr))
				{
					// A value that fails to parse leaves km at 0, so unparsable distances count as
					// 0 km.
					Double.TryParse (kmStr, out km);
					// The cast truncates, e.g. "1234.9" gives 1234.
					kmTotal = (int) km;
				}
				int kmFlown = 0;
				kmStr = JsonHelper.GetProperty (rootToken, "miniTracker.kilometersFromDeparture");
				if (!String.IsNullOrEmpty (kmStr))
				{
					Double.TryParse (kmStr, out km);
					kmFlown = (int) km;
				}
				// Flown beyond total clamps to 0, e.g. 1010 flown of 1000 gives 0 rather than -10.
				int kmRemaining = kmTotal - kmFlown;
				if (kmRemaining < 0) kmRemaining = 0;

				// Round the distance up if it has arrived.
				if (arrivalTime.Actual != null)
				{
					// Once landed, flown is rounded up to the total, which stays as it is. For
					// example, total 1000 and flown 980 become total 1000, flown 1000, remaining 0.
					kmFlown = kmTotal;
					kmRemaining = 0;
				}

				// Convert the distances to miles.
				int milesTotal = (int) (kmTotal * 0.6214);
				int milesFlown = (int) (kmFlown * 0.6214);
				int milesRemaining = milesTotal - milesFlown;
				if (milesRemaining < 0) milesRemaining = 0;

				// Create the flight info.
				FlightInfo flightInfo = new FlightInfo 
				{
					FlightId         = flight.FlightId,
					Code             = flight.Code,
					Airline          = flight.Airline,
					Logo             = flight.Logo,
					FlightNumber     = flight.FlightNumber,
					KmTotal          = kmTotal,
					KmFlown          = kmFlown,
					KmRemaining      = kmRemaining,
					MilesTotal       = milesTotal,
					MilesFlown       = milesFlown,
					MilesRemaining   = milesRemaining,

					DepartureAirport = flight.DepartureAirport,
					DepartureTime    = departureTime,
					ArrivalAirport   = flight.ArrivalAirport,
					ArrivalTime      = arrivalTime,
					DivertedAirport  = divertedArpt,
					Status           = statusInfo,
					TailNumber       = flight.TailNumber,
                    Model            = flight.Model,
				};

				return flightInfo;
			}
			catch (Exception ex)
			{
				exception = ex;
				return null;
			}
		}

		/// <summary>
		/// Reads fields in exactly the order Write writes them; any failure, a bad header included,
		/// is rethrown as a new exception with the original inside.
		/// </summary>
		public static FlightInfo Read (BinaryReader br)
		{
			try
			{
				// Verify the signature.
				if (!br.ReadString().Equals (Signature)) throw new Exception ("An invalid flight information signature was detected.");

				// Verify the version.
				int version = br.ReadInt32();
				// Older records pass and newer ones are refused, e.g. version 1 reads and version
				// 3 throws.
				if (version > Version) throw new Exception ("An unsupported flight information version was detected.");

				// Read the flight.
				FlightInfo flight 	  = new FlightInfo();
				// Write stores null strings as empty, so they come back as empty strings, not
				// null.
				flight.FlightId       = br.ReadString();
				flight.Code 	      = br.ReadString();
				flight.Airline 	      = br.ReadString();
				flight.Logo 	      = br.ReadString();
				flight.FlightNumber   = br.ReadString();
				flight.TailNumber     = br.ReadString();
				flight.Model   		  = br.ReadString();
				flight.KmTotal        = br.ReadInt32();
				flight.KmFlown        = br.ReadInt32();
				flight.KmRemaining    = br.ReadInt32();
				flight.MilesTotal     = br.ReadInt32();
				flight.MilesFlown     = br.ReadInt32();
				flight.MilesRemaining = br.ReadInt32();
				flight.DepartureAirport = FlightAirportInfo.Read (br);
				flight.DepartureTime    = FlightTimeInfo.Read    (br);
				flight.ArrivalAirport   = FlightAirportInfo.Read (br);
				flight.ArrivalTime      = FlightTimeInfo.Read    (br);
				flight.Status           = FlightStatusInfo.Read  (br);
				flight.TravelParms      = AircraftTravelParms.Read (br);
				flight.AircraftInfo     = AircraftInfo.Read	 (br);

				// As of format version 2
				if (version >= 2)
				{
					flight.DivertedAirport  = FlightAirportInfo.Read (br);
				}
				else
				{
					// Version 1 data has no diverted airport, so it gets the empty one that a
					// flight that was not diverted has.
					flight.DivertedAirport  = new FlightAirportInfo();
				}

				return flight;
			}
			catch (Exception ex)
			{
				throw new Exception ("An error occured reading a flight information.", ex);
			}
		}

		public void Write (BinaryWriter bw)
		{
			try
			{
				bw.Write (Signature);
				bw.Write (Version);
				// A null string is written as empty because BinaryWriter.Write(string) throws on
				// null.
				bw.Write ((FlightId == null) ? String.Empty : FlightId);
				bw.Write ((Code == null) ? String.Empty : Code);
				bw.Write ((Airline == null) ? String.Empty : Airline);
				bw.Write ((Logo == null) ? String.Empty : Logo);
				bw.Write ((FlightNumber == null) ? String.Empty : FlightNumber);
				bw.Write ((TailNumber == null) ? String.Empty : TailNumber);
				bw.Write ((Model == null) ? String.Empty : Model);
				bw.Write (KmTotal);
				bw.Write (KmFlown);
				bw.Write (KmRemaining);
				bw.Write (MilesTotal);
				bw.Write (MilesFlown);
				bw.Write (MilesRemaining);
				DepartureAirport.Write (bw);
				DepartureTime.Write (bw);
				ArrivalAirport.Write (bw);
				ArrivalTime.Write (bw);
				Status.Write (bw);
				TravelParms.Write (bw);
				AircraftInfo.Write (bw);
				// Kept last, since version 1 records end after AircraftInfo and Read only expects
				// this field from version 2 on.
				DivertedAirport.Write (bw);
			}
			catch (Exception ex)
			{
				throw new Exception ("An error occured writing the flight information.", ex);
			}
		}

		/// <summary>
		/// Starts from a shallow copy, then swaps in clones of the nested objects below so edits to
		/// them on the copy do not reach this instance.
		/// </summary>
		public FlightInfo Clone()
		{
			FlightInfo newInfo = (FlightInfo) this.MemberwiseClone();
			newInfo.DepartureAirport = this.DepartureAirport.Clone();
			newInfo.DepartureTime    = this.DepartureTime.Clone();
			newInfo.ArrivalAirport   = this.ArrivalAirport.Clone();
			newInfo.ArrivalTime      = this.ArrivalTime.Clone();
			newInfo.Status           = this.Status.Clone();
			newInfo.TravelParms      = TravelParms.Clone();
			newInfo.AircraftInfo     = AircraftInfo.Clone();
			return newInfo;
		}
	}
}
