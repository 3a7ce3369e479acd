/*
 * Models one entry of an airport flight list: a flight, or, per Behavior, a date separator or a
 * button asking for earlier or later flights. Flight entries are built from a FlightInfo object or
 * from one of three JSON shapes: a board entry read through JObject, a flight element read by
 * plain text searches, and a route search result checked against two given airports. The board
 * parser stores the far airport in private fields, and SetOriginDestinationAirports then places it
 * and the queried airport by direction. SubStatus, GetScheduledTime and GetStatusTime derive
 * display text and local times from the stored nullable times and the timezone offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Graphics;

using Elvevik.Utility;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elvevik
{
    /// <summary>
    /// Every property has a private setter, so values are set only by the constructors and the
    /// FromJson factories inside this class.
    /// </summary>
    class AirportFlight
    {
        /// <summary>
        /// Changed only through Selected, which ignores writes on entries that are not flights.
        /// </summary>
        private bool _selected;
        /// <summary>
        /// These four fields hold the far end of a board flight (the origin for an arrival, the
        /// destination for a departure) between parsing and SetOriginDestinationAirports; the other
        /// constructors and factories leave them null.
        /// </summary>
        private string _airportName;
        private string _country;
        private string _airportCode;
        private string _city;

        /// <summary>
        /// Used by the FromJson object initializers; marks the entry as a flight with every other
        /// value at its default, so IsArrival is false unless the initializer sets it.
        /// </summary>
        private AirportFlight()
        {
            BehavesAs = Behavior.FlightInfo;
        }

        /// <summary>
        /// Date separator entry; only the calendar date is kept, so 14:30 on a day becomes 00:00 of
        /// that day.
        /// </summary>
        public AirportFlight(DateTime date)
        {
            BehavesAs = Behavior.DateSeparator;
            SeparatorDate = date.Date;
        }

        /// <summary>
        /// Button entry: true gives the later-flights button, false the earlier-flights button.
        /// </summary>
        public AirportFlight(bool isGetLaterFlightsButton)
        {
            BehavesAs = isGetLaterFlightsButton ? Behavior.GetLaterFlightsButton : Behavior.GetEarlierFlightsButton;
        }

        /// <summary>
        /// Copies a FlightInfo's airports, times, gates and status into a flight entry. Both
        /// timezone offsets are set to zero, so GetScheduledTime and GetStatusTime return the
        /// stored times unshifted. IsArrival stays false, so both of those methods use departure
        /// times. CodeShares, AircraftModel and AircraftRegistration are not set.
        /// </summary>
        public AirportFlight(FlightInfo flight)
        {
            BehavesAs = Behavior.FlightInfo;

            Code = flight.Code;
            FlightNumber = flight.FlightNumber;
            Airline = flight.Airline;
            Logo = flight.Logo;

            OriginAirportName = flight.DepartureAirport.Name;
            OriginAirportCode = flight.DepartureAirport.Code;
            OriginCity = flight.DepartureAirport.City;
            OriginCountry = flight.DepartureAirport.Country;

            DestinationAirportName = flight.ArrivalAirport.Name;
            DestinationAirportCode = flight.ArrivalAirport.Code;
            DestinationCity = flight.ArrivalAirport.City;
            DestinationCountry = flight.ArrivalAirport.Country;

            ScheduledDeparture = flight.DepartureTime.Scheduled;
            EstimatedDeparture = flight.DepartureTime.Estimated;
            ActualDeparture = flight.DepartureTime.Actual;

            ScheduledArrival = flight.ArrivalTime.Scheduled;
            EstimatedArrival = flight.ArrivalTime.Estimated;
            ActualArrival = flight.ArrivalTime.Actual;

            OriginTimezoneName = flight.DepartureAirport.TimezoneName;
            DestTimezoneName = flight.ArrivalAirport.TimezoneName;

            OriginTimezoneOffset = 0;
            DestTimezoneOffset = 0;

            OriginTerminal = flight.DepartureAirport.Terminal;
            OriginGate = flight.DepartureAirport.Gate;
            OriginBaggage = flight.DepartureAirport.Baggage;
            DestinationTerminal = flight.ArrivalAirport.Terminal;
            DestinationGate = flight.ArrivalAirport.Gate;
            DestinationBaggage = flight.ArrivalAirport.Baggage;

            Status = flight.Status.Status;
            StatusColor = flight.Status.StatusBkgColor;
        }

        /// <summary>
        /// Writes are ignored unless the entry is a flight, and BehavesAs is fixed at construction,
        /// so separators and buttons always read false.
        /// </summary>
        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                if (BehavesAs == Behavior.FlightInfo)
                    _selected = value;
            }
        }

        /// <summary>
        /// Which kind of list entry this is; only FlightInfo entries carry flight data and can be
        /// selected.
        /// </summary>
        public enum Behavior { FlightInfo, DateSeparator, GetEarlierFlightsButton, GetLaterFlightsButton };
        public Behavior BehavesAs { get; private set; }

        /// <summary>
        /// Set only by the date constructor; null on every other kind.
        /// </summary>
        public DateTime? SeparatorDate { get; private set; }

        /// <summary>
        /// Set only by the board FromJson. It chooses whether GetScheduledTime and GetStatusTime
        /// use arrival or departure times, and where SetOriginDestinationAirports puts the queried
        /// airport.
        /// </summary>
        public bool IsArrival { get; private set; }

        public string Code { get; private set; }
        public string FlightNumber { get; private set; }

        public string Status { get; private set; }
        /// <summary>
        /// Compares a known time against its schedule, trying in turn actual arrival, estimated
        /// arrival, actual departure and estimated departure, and only when a scheduled arrival
        /// exists; otherwise it returns null. A difference up to
        /// FlightStatusInfo.DelayGraceMinutes, including any early time, counts as on time.
        /// Example: a scheduled arrival of 14:00 with an estimate of 14:40 gives 40 minutes; if
        /// that is above the grace, the text is "Arrival delayed by" plus
        /// MinutesToHoursAndMins(40).
        /// </summary>
        public string SubStatus
        {
            get
            {
                var ts = TimeSpan.Zero;

                if (ScheduledArrival != null)
                {
                    if (ActualArrival != null)    // landed
                    {
                        // The int cast truncates minutes, so 35.9 minutes is reported as 35.
                        ts = (TimeSpan)(ActualArrival - ScheduledArrival);
                        if (ts.TotalMinutes <= FlightStatusInfo.DelayGraceMinutes)  // assume 10 minutes to be on time
                            return "On time";
                        else
                            return string.Format("Landed {0} late", DateTimeHelper.MinutesToHoursAndMins((int)ts.TotalMinutes));
                    }
                    else if (EstimatedArrival != null)      // expected
                    {
                        ts = (TimeSpan)(EstimatedArrival - ScheduledArrival);
                        if (ts.TotalMinutes <= FlightStatusInfo.DelayGraceMinutes)  // assume 10 minutes to be on time
                            return "On time";
                        else
                            return string.Format("Arrival delayed by {0}", DateTimeHelper.MinutesToHoursAndMins((int)ts.TotalMinutes));
                    }
                    else if (ActualDeparture != null)   // originally left origin
                    {
                        // An on-time actual departure returns null rather than "On time", so a
                        // departed flight with neither an actual nor an estimated arrival shows no
                        // sub-status.
                        ts = (TimeSpan)(ActualDeparture - ScheduledDeparture);
                        if (ts.TotalMinutes <= FlightStatusInfo.DelayGraceMinutes)  // assume 10 minutes to be on time
                            return null;
                        else
                            return string.Format("Departed {0} late", DateTimeHelper.MinutesToHoursAndMins((int)ts.TotalMinutes));
                    }
                    else if (EstimatedDeparture != null)    // expected
                    {
                        ts = (TimeSpan)(EstimatedDeparture - ScheduledDeparture);
                        if (ts.TotalMinutes <= FlightStatusInfo.DelayGraceMinutes)  // assume 10 minutes to be on time
                            return "On time";
                        else
                            return string.Format("Departure delayed by {0}", DateTimeHelper.MinutesToHoursAndMins((int)ts.TotalMinutes));
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Set from the board color name in the first FromJson or from the FlightInfo background
        /// color; the other two FromJson overloads leave it unset.
        /// </summary>
        public Color StatusColor { get; private set; }

        public string Airline { get; private set; }
        public string Logo { get; private set; }

        /// <summary>
        /// Codeshare numbers written as IATA code, a space and the number, for example "BA 1234".
        /// Set only by the board FromJson and left null elsewhere.
        /// </summary>
        public IEnumerable<string> CodeShares { get; private set; }

        /// <summary>
        /// Offsets are in seconds, as the -28800 next to offsetHours -8:00 in the sample JSON near
        /// GetAirportDetails shows. They are added to the stored times to give airport-local times.
        /// </summary>
        public int OriginTimezoneOffset { get; private set; }
        public string OriginTimezoneName { get; private set; }
        public int DestTimezoneOffset { get; private set; }
        public string DestTimezoneName { get; private set; }

        public string OriginAirportName { get; private set; }
        public string OriginAirportCode { get; private set; }
        public string OriginCity { get; private set; }
        public string OriginCountry { get; private set; }
        public string OriginTerminal { get; private set; }
        public string OriginGate { get; private set; }
        public string OriginBaggage { get; private set; }

        public string DestinationAirportName { get; private set; }
        public string DestinationAirportCode { get; private set; }
        public string DestinationCity { get; private set; }
        public string DestinationCountry { get; private set; }
        public string DestinationTerminal { get; private set; }
        public string DestinationGate { get; private set; }
        public string DestinationBaggage { get; private set; }

        public DateTime? ScheduledDeparture { get; private set; }
        public DateTime? ScheduledArrival { get; private set; }

        public DateTime? EstimatedDeparture { get; private set; }
        public DateTime? EstimatedArrival { get; private set; }

        public DateTime? ActualDeparture { get; private set; }
        public DateTime? ActualArrival { get; private set; }

        public string AircraftModel { get; private set; }
        public string AircraftRegistration { get; private set; }

        /// <summary>
        /// Builds a flight from one board entry for the queried airport, where isArrival says
        /// whether the flight lands there. The airline, flight number and both timezone offsets are
        /// required. Any exception on the way, such as a missing status text or a missing airport
        /// name, is caught and yields null, so callers must skip null results. Times, gates,
        /// baggage, aircraft and timezone abbreviations are optional and stay null when absent.
        /// </summary>
        public static AirportFlight FromJson(string json, bool isArrival, Airport airport, IEnumerable<Airline> airlines)
        {
            try
            {
                var root = JObject.Parse(json);

                var flightToken = root.SelectToken("flight");

                var status = JsonHelper.GetProperty(flightToken, "status.generic.status.text");
                // Upper-cases only the first letter, so "landed" becomes "Landed", which the next
                // step turns into "Arrived". An empty or missing text throws here and ends in the
                // catch.
                status = Char.ToUpper(status.First()) + status.Substring(1);

                // arrived
                status = status.Replace("Landed", "Arrived");

                var statusColor = JsonHelper.GetProperty(flightToken, "status.generic.status.color");
                // Unknown or missing color names keep grey. Matching is case-sensitive, so "Red"
                // also stays grey.
                var statusBackColor = ColorHelper.Grey;
                switch (statusColor)
                {
                    case "gray":
                        statusBackColor = ColorHelper.Grey;
                        break;
                    case "yellow":
                        statusBackColor = ColorHelper.Yellow;
                        break;
                    case "green":
                        statusBackColor = ColorHelper.Green;
                        break;
                    case "red":
                        statusBackColor = ColorHelper.Red;
                        break;
                }

                // The airline is matched by its ICAO code, and flights of airlines not in the list
                // are dropped.
                var airlineCode = JsonHelper.GetProperty(flightToken, "airline.code.icao");

                var airline = airlines.FirstOrDefault(p => p.IcaoCode == airlineCode);
                if (airline == null)
                    return null;

                // From here on, airlineCode is the airline's own Code, used both for display and
                // to cut the prefix off the flight number.
                airlineCode = airline.Code;

                var flightNumber = JsonHelper.GetProperty(flightToken, "identification.number.default");
                if (flightNumber == null)
                    return null;

                // Cuts as many leading characters as the code is long, so "BA123" with Code "BA"
                // gives "123". A number shorter than the code throws, and the flight is dropped.
                flightNumber = flightNumber.Substring(airlineCode.Length);

                // Name and logo are taken now because the codeshare loop below reuses the airline
                // variable.
                var airlineName = airline.Name;
                var airlineLogo = airline.Logo;

                var codeshares = new List<string>();

                var codeshareTokens = flightToken.SelectToken("identification.codeshare");
                if (codeshareTokens != null)
                {
                    foreach (var codeshareToken in codeshareTokens.Children())
                    {
                        var codeshare = codeshareToken.Value<string>();
                        if (codeshare != null)
                        {
                            // The first listed airline whose IATA code is a prefix of the
                            // codeshare wins, so list order matters when codes share a prefix.
                            // Codeshares with no matching airline are left out.
                            airline = airlines.FirstOrDefault((Airline p) => p.IataCode != null && codeshare.StartsWith(p.IataCode));
                            if (airline != null)
                            {
                                var iataCodeLength = airline.IataCode.Length;
                                // For example, "BA1234" with IATA code "BA" yields the number
                                // "1234", stored as "BA 1234".
                                var codeshareNumber = codeshare.Substring(iataCodeLength, codeshare.Length - iataCodeLength);
                                codeshare = string.Format("{0} {1}", airline.IataCode, codeshareNumber);
                                codeshares.Add(codeshare);
                            }
                        }
                    }
                }

                // timezone

                var originTimezoneOffset = 0;
                // Both offsets are required and must be whole numbers, or the flight is dropped;
                // the abbreviations may be null.
                var s = JsonHelper.GetProperty(flightToken, "airport.origin.timezone.offset");
                if (s == null || !int.TryParse(s, out originTimezoneOffset))
                    return null;

                var originTimezoneName = JsonHelper.GetProperty(flightToken, "airport.origin.timezone.abbr");

                var destTimezoneOffset = 0;
                s = JsonHelper.GetProperty(flightToken, "airport.destination.timezone.offset");
                if (s == null || !int.TryParse(s, out destTimezoneOffset))
                    return null;

                var destTimezoneName = JsonHelper.GetProperty(flightToken, "airport.destination.timezone.abbr");

                // Only the far airport is read here: the origin for an arrival and the destination
                // for a departure. The queried airport fills the other end in
                // SetOriginDestinationAirports.
                var originAirportCode = JsonHelper.GetProperty(flightToken, isArrival ? "airport.origin.code.iata" : "airport.destination.code.iata");
                var originAirportName = JsonHelper.GetProperty(flightToken, isArrival ? "airport.origin.name" : "airport.destination.name");
                originAirportName = originAirportName.Replace("\"", string.Empty).Replace("\\u0027", "'").Replace("\\/", "/");
                var originCity = JsonHelper.GetProperty(flightToken, isArrival ? "airport.origin.position.region.city" : "airport.destination.position.region.city");
                originCity = originCity.Replace("\"", string.Empty).Replace("\\u0027", "'").Replace("\\/", "/");
                var originCountry = JsonHelper.GetProperty(flightToken, isArrival ? "airport.origin.position.country.name" : "airport.destination.position.country.name");
                // The country also has "United States" shortened to "USA".
                originCountry = originCountry.Replace("\"", string.Empty).Replace("\\u0027", "'").Replace("\\/", "/").Replace("United States", "USA");

                DateTime? scheduledDeparture = null;
                int timex;
                // Each time is a whole Unix timestamp. A missing or non-integer value leaves that
                // time null without dropping the flight.
                var stemp = JsonHelper.GetProperty(flightToken, "time.scheduled.departure");
                if (stemp != null && int.TryParse(stemp, out timex))
                    scheduledDeparture = DateTimeHelper.DateTimeFromUnixTime(timex);

                DateTime? scheduledArrival = null;
                stemp = JsonHelper.GetProperty(flightToken, "time.scheduled.arrival");
                if (stemp != null && int.TryParse(stemp, out timex))
                    scheduledArrival = DateTimeHelper.DateTimeFromUnixTime(timex);

                DateTime? atdep = null;
                stemp = JsonHelper.GetProperty(flightToken, "time.real.departure");
                if (stemp != null && int.TryParse(stemp, out timex))
                    atdep = DateTimeHelper.DateTimeFromUnixTime(timex);

                DateTime? atarr = null;
                stemp = JsonHelper.GetProperty(flightToken, "time.real.arrival");
                if (stemp != null && int.TryParse(stemp, out timex))
                    atarr = DateTimeHelper.DateTimeFromUnixTime(timex);

                DateTime? estdep = null;
                stemp = JsonHelper.GetProperty(flightToken, "time.estimated.departure");
                if (stemp != null && int.TryParse(stemp, out timex))
                    estdep = DateTimeHelper.DateTimeFromUnixTime(timex);

                DateTime? estarr = null;
                stemp = JsonHelper.GetProperty(flightToken, "time.estimated.arrival");
                if (stemp != null && int.TryParse(stemp, out timex))
                    estarr = DateTimeHelper.DateTimeFromUnixTime(timex);

                // Terminal, baggage and gate are read for both ends whatever the direction, and
                // each may be null.
                var originTerminal = JsonHelper.GetProperty(flightToken, "airport.origin.info.terminal");
                var originBaggage = JsonHelper.GetProperty(flightToken, "airport.origin.info.baggage");
                var originGate = JsonHelper.GetProperty(flightToken, "airport.origin.info.gate");

                var destTerminal = JsonHelper.GetProperty(flightToken, "airport.destination.info.terminal");
                var destBaggage = JsonHelper.GetProperty(flightToken, "airport.destination.info.baggage");
                var destGate = JsonHelper.GetProperty(flightToken, "airport.destination.info.gate");

                var aircraftModel = JsonHelper.GetProperty(flightToken, "aircraft.model.text");
                var aircraftReg = JsonHelper.GetProperty(flightToken, "aircraft.registration");

                // The initializer can set the private far-airport fields because it runs inside
                // the class; the public airport properties stay null until the next call.
                var flight = new AirportFlight
                {
                    Code = airlineCode,
                    FlightNumber = flightNumber,
                    Airline = airlineName,
                    Logo = airlineLogo,
                    IsArrival = isArrival,
                    CodeShares = codeshares,

                    Status = status,
                    StatusColor = statusBackColor,

                    OriginTimezoneName = originTimezoneName,
                    OriginTimezoneOffset = originTimezoneOffset,
                    DestTimezoneName = destTimezoneName,
                    DestTimezoneOffset = destTimezoneOffset,

                    _airportCode = originAirportCode,
                    _airportName = originAirportName,
                    _city = originCity,
                    _country = originCountry,

                    ScheduledDeparture = scheduledDeparture,
                    ActualDeparture = atdep,
                    EstimatedDeparture = estdep,
                    ScheduledArrival = scheduledArrival,
                    ActualArrival = atarr,
                    EstimatedArrival = estarr,

                    OriginTerminal = originTerminal,
                    OriginBaggage = originBaggage,
                    OriginGate = originGate,

                    DestinationTerminal = destTerminal,
                    DestinationBaggage = destBaggage,
                    DestinationGate = destGate,

                    AircraftModel = aircraftModel,
                    AircraftRegistration = aircraftReg,
                };

                // A null airport throws inside this call, and the catch then returns null.
                flight.SetOriginDestinationAirports(airport);

                return flight;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads a flight element by text search rather than by JSON parsing, so key order and
        /// exact spacing matter. The airline name and IATA code come from the text between
        /// "airline": and ,"airport":, and the flight number from the first "default" value in the
        /// whole text. The airports come from the origin and destination blocks, and the scheduled
        /// times from the time block. A missing marker returns null. IsArrival stays false, and no
        /// estimated or actual times, color or codeshares are set.
        /// </summary>
        public static AirportFlight FromJson(string json)
        {
            string airlineName = null;
            var parser = new StringParser(json);
            string element = null;
            if (!parser.skipToEndOf("\"airline\":") || !parser.extractTo(",\"airport\":", ref element))
                return null;

            parser = new StringParser(element);
            if (!parser.skipToEndOf("\"name\":\"") || !parser.extractTo("\"", ref airlineName))
                return null;

            string airlineCode = null;
            if (!parser.skipToEndOf("\"code\":{\"iata\":\"") || !parser.extractTo("\"", ref airlineCode))
                return null;

            string flightNumber = null;
            parser = new StringParser(json);
            if (!parser.skipToEndOf("\"default\":\"") || !parser.extractTo("\"", ref flightNumber))
                return null;

            // JSON = "flight": {"identification": {"number": {"default": "AA123"}}
            flightNumber = flightNumber.Replace(airlineCode, string.Empty);

            string originAirportCode = null;
            string originAirportName = null;
            string originCountry = null;
            string originCity = null;
            parser = new StringParser(json);
            if (!parser.skipToEndOf("\"airport\":{\"origin\":") || !parser.extractTo(",\"destination\":", ref element))
                return null;

            // Fields that GetAirportDetails cannot find stay null and the offset stays 0; the
            // flight is still built.
            GetAirportDetails(element, out originAirportName, out originAirportCode, out originCountry, out originCity, out string originTimezoneName, out int originTimezoneOffset);

            string destAirportCode = null;
            string destAirportName = null;
            string destCountry = null;
            string destCity = null;
            parser = new StringParser(json);
            // The destination block is the text from the first "destination": up to "time":.
            if (!parser.skipToEndOf("\"destination\":") || !parser.extractTo("\"time\":", ref element))
                return null;

            GetAirportDetails(element, out destAirportName, out destAirportCode, out destCountry, out destCity, out string destTimezoneName, out int destTimezoneOffset);

            DateTime? scheduledDeparture = null;
            int timex = 0;
            parser = new StringParser(json);
            if (!parser.skipToEndOf("\"time\":{\"scheduled\":{\"departure\":") || !parser.extractTo(",", ref element))
                return null;

            // JSON = "time":{"scheduled":{"departure":null,"arrival":1237093800},
            // JSON = "time":{"scheduled":{"departure":1237093800,"arrival":1237093800},

            element = element.Replace("null", string.Empty);
            // Once "null" is removed, TryParse rejects the empty string, so a null departure
            // leaves the time null.
            if (int.TryParse(element, out timex))
                scheduledDeparture = DateTimeHelper.DateTimeFromUnixTime(timex);

            DateTime? scheduledArrival = null;
            // Continues on the same parser after the departure value, so this finds the arrival
            // inside the scheduled block, read up to its closing brace.
            if (!parser.skipToEndOf("\"arrival\":") || !parser.extractTo("}", ref element))
                return null;

            element = element.Replace("null", string.Empty);
            if (int.TryParse(element, out timex))
                scheduledArrival = DateTimeHelper.DateTimeFromUnixTime(timex);

            // The status text is the field the airport boards read, capitalised as they do, since
            // a flight shown or kept needs one.
            string status = null;
            parser = new StringParser(json);
            if (!parser.skipToEndOf("\"generic\":{\"status\":{\"text\":\"") || !parser.extractTo("\"", ref status) || status.Length == 0)
                return null;

            return new AirportFlight
            {
                Status = Char.ToUpper(status[0]) + status.Substring(1),
                Airline = airlineName,
                Code = airlineCode,
                FlightNumber = flightNumber,
                OriginAirportCode = originAirportCode,
                OriginAirportName = originAirportName,
                OriginCity = originCity,
                OriginCountry = originCountry,
                DestinationAirportCode = destAirportCode,
                DestinationAirportName = destAirportName,
                DestinationCity = destCity,
                DestinationCountry = destCountry,
                OriginTimezoneName = originTimezoneName,
                OriginTimezoneOffset = originTimezoneOffset,
                DestTimezoneName = destTimezoneName,
                DestTimezoneOffset = destTimezoneOffset,
                ScheduledDeparture = scheduledDeparture,
                ScheduledArrival = scheduledArrival,
            };
        }

        /// <summary>
        /// Reads a route search result by text search. The result is kept only if it is for the
        /// given origin and destination airports and, when airlineCode is not null, for that
        /// airline. Airport names come from the given Airport objects, while cities and countries
        /// come from the text. Any missing marker or mismatch returns null, but times that are
        /// present and not integers just stay null. IsArrival is false and both offsets are 0.
        /// </summary>
        public static AirportFlight FromJson(string json, Airport originAirport, Airport destAirport, string airlineCode)
        {
            var parser = new StringParser(json);

            string myAirlineCode = null;
            if (!parser.skipToEndOf("\"airline\":\"") || !parser.extractTo("\"", ref myAirlineCode))
                return null;
            // Only the argument is upper-cased and the text's code is compared as found, so "ba"
            // matches "BA" but nothing matches "Ba".
            if (airlineCode != null && airlineCode.ToUpperInvariant() != myAirlineCode)
                return null;

            string flightNumber = null;
            parser = new StringParser(json);
            // Takes the raw text after "flight_no": up to the next comma; every occurrence of the
            // airline code is then removed from it.
            if (!parser.skipToEndOf("\"flight_no\":") || !parser.extractTo(",", ref flightNumber))
                return null;
            flightNumber = flightNumber.Replace(myAirlineCode, string.Empty);

            string originAirportCode = null;
            string originAirportCity = null;
            string originAirportCountry = null;
            parser = new StringParser(json);
            if (!parser.skipToEndOf("\"flyFrom\":\"") || !parser.extractTo("\"", ref originAirportCode) || originAirportCode != originAirport.Code)
                return null;
            parser = new StringParser(json);
            if (!parser.skipToEndOf("\"cityFrom\":\"") || !parser.extractTo("\"", ref originAirportCity))
                return null;
            parser = new StringParser(json);
            // Skips to the country code, then takes the next "name" after it as the country name.
            if (!parser.skipToEndOf("\"countryFrom\":{\"code\":\"") || !parser.skipToEndOf("\"name\":\"") || !parser.extractTo("\"", ref originAirportCountry))
                return null;

            string destAirportCode = null;
            string destAirportCity = null;
            string destAirportCountry = null;
            parser = new StringParser(json);
            if (!parser.skipToEndOf("\"flyTo\":\"") || !parser.extractTo("\"", ref destAirportCode))
                return null;
            parser = new StringParser(json);
            if (!parser.skipToEndOf("\"cityTo\":\"") || !parser.extractTo("\"", ref destAirportCity))
                return null;
            parser = new StringParser(json);
            // The destination code is checked against destAirport only after the city and country
            // have been read.
            if (!parser.skipToEndOf("\"countryTo\":{\"code\":\"") || !parser.skipToEndOf("\"name\":\"") || !parser.extractTo("\"", ref destAirportCountry) || destAirportCode != destAirport.Code)
                return null;

            DateTime? scheduledDeparture = null;
            int timex = 0;
            parser = new StringParser(json);
            string element = null;
            if (!parser.skipToEndOf("\"dTime\":") || !parser.extractTo(",", ref element))
                return null;
            if (int.TryParse(element, out timex))
                scheduledDeparture = DateTimeHelper.DateTimeFromUnixTime(timex);

            DateTime? scheduledArrival = null;
            parser = new StringParser(json);
            if (!parser.skipToEndOf("\"aTime\":") || !parser.extractTo(",", ref element))
                return null;
            if (int.TryParse(element, out timex))
                scheduledArrival = DateTimeHelper.DateTimeFromUnixTime(timex);

            return new AirportFlight
            {
                Code = myAirlineCode,
                FlightNumber = flightNumber,
                OriginAirportCode = originAirportCode,
                OriginAirportName = originAirport.Name,
                OriginCity = originAirportCity,
                OriginCountry = originAirportCountry,
                DestinationAirportCode = destAirportCode,
                DestinationAirportName = destAirport.Name,
                DestinationCity = destAirportCity,
                DestinationCountry = destAirportCountry,
                ScheduledDeparture = scheduledDeparture,
                ScheduledArrival = scheduledArrival,
            };
        }

        /// <summary>
        /// Scheduled local time at the row's airport: the arrival time plus the destination offset
        /// for arrivals, otherwise the departure time plus the origin offset. Example: a stored
        /// departure of 16:00 with offset -28800 gives 08:00. DateTime.MaxValue stands for no
        /// scheduled time and compares after any real time.
        /// </summary>
        public DateTime GetScheduledTime()
        {
            DateTime ret = DateTime.MaxValue;

            if (IsArrival)
            {
                if (ScheduledArrival != null)
                    ret = ((DateTime)ScheduledArrival).AddSeconds(DestTimezoneOffset);
            }
            else
            {
                if (ScheduledDeparture != null)
                    ret = ((DateTime)ScheduledDeparture).AddSeconds(OriginTimezoneOffset);
            }

            return ret;
        }

        /// <summary>
        /// Returns the best known local time for the direction, taking actual, else estimated, else
        /// scheduled, and shifting it by the matching offset. Returns null when all three are
        /// missing.
        /// </summary>
        public DateTime? GetStatusTime()
        {
            DateTime? ret = null;

            if (IsArrival)
            {
                if (ActualArrival != null)
                    ret = ((DateTime)ActualArrival).AddSeconds(DestTimezoneOffset);
                else if (EstimatedArrival != null)
                    ret = ((DateTime)EstimatedArrival).AddSeconds(DestTimezoneOffset);
                else if (ScheduledArrival != null)
                    ret = ((DateTime)ScheduledArrival).AddSeconds(DestTimezoneOffset);
            }
            else
            {
                if (ActualDeparture != null)
                    ret = ((DateTime)ActualDeparture).AddSeconds(OriginTimezoneOffset);
                else if (EstimatedDeparture != null)
                    ret = ((DateTime)EstimatedDeparture).AddSeconds(OriginTimezoneOffset);
                else if (ScheduledDeparture != null)
                    ret = ((DateTime)ScheduledDeparture).AddSeconds(OriginTimezoneOffset);
            }

            return ret;
        }

        /// <summary>
        /// For an arrival, the queried airport is the destination and the far airport parsed
        /// earlier is the origin; for a departure it is the other way round.
        /// </summary>
        private void SetOriginDestinationAirports(Airport airport)
        {
            // called from FromJson after airport is identified

            if (IsArrival)
            {
                OriginAirportCode = _airportCode;
                OriginAirportName = _airportName;
                OriginCity = _city;
                OriginCountry = _country;
                DestinationAirportCode = airport.Code;
                DestinationAirportName = airport.Name;
                DestinationCity = airport.City;
                DestinationCountry = airport.Country;
            }
            else
            {
                OriginAirportCode = airport.Code;
                OriginAirportName = airport.Name;
                OriginCity = airport.City;
                OriginCountry = airport.Country;
                DestinationAirportCode = _airportCode;
                DestinationAirportName = _airportName;
                DestinationCity = _city;
                DestinationCountry = _country;
            }
        }

        /// <summary>
        /// Runs one chain of searches on a single parser, so the fields must appear in the order
        /// name, IATA code, country name, city, offset, abbreviation, as in the sample below. All
        /// outputs are reset first, so if any of the first four is missing, every remaining output
        /// stays null and the offset stays 0. The timezone is read only when all four were found.
        /// The name must directly follow an opening brace, and the country is the first "name"
        /// after "country":{.
        /// </summary>
        private static void GetAirportDetails(string element, out string airportName, out string airportCode, out string country, out string city, out string timezoneName, out int timezoneOffset)
        {
            // {"name":"Santa Barbara Municipal","code":{"iata":"SBA","icao":"KSBA"},"position":{"latitude":34.4183,"longitude":-119.875,"altitude":14,"country":{"code":"US","name":"United States","id":241},"region":{"city":"Santa Barbara, CA"}},"timezone":{"name":"America/Los_Angeles","offset":-28800,"offsetHours":"-8:00","abbr":"PST","abbrName":"Pacific Standard Time","isDst":false}}
            //{ "origin": {"name":"Santa Barbara Municipal","code":{"iata":"SBA", ... }

            var parser = new StringParser(element);
            airportName = airportCode = country = city = timezoneName = null;
            timezoneOffset = 0;
            if (parser.skipToEndOf("{\"name\":\"") && parser.extractTo("\"", ref airportName)
                && parser.skipToEndOf("\"code\":{\"iata\":\"") && parser.extractTo("\"", ref airportCode)
                && parser.skipToEndOf("\"country\":{") && parser.skipToEndOf("\"name\":\"") && parser.extractTo("\"", ref country)
                && parser.skipToEndOf("\"city\":\"") && parser.extractTo("\"", ref city))
            {
                string seconds = null;
                // The offset runs to the next comma and must parse as an integer, for example
                // -28800. The abbreviation, such as PST, is read only after the offset parses.
                if (parser.skipToEndOf("\"offset\":") && parser.extractTo(",", ref seconds)
                    && int.TryParse(seconds, out timezoneOffset)
                    && parser.skipToEndOf("\"abbr\":\""))
                {
                    parser.extractTo("\"", ref timezoneName);
                }
            }
        }
    }
}
