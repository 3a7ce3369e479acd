/*
 * Assembles one airport snapshot from a single JSON response. Details, weather and delay
 * statistics come from their own parsers. The arrival and departure lists are cut out of the text
 * and parsed flight by flight: arrivals are the text between the arrivals and departures item
 * markers, and departures run from the departures item marker up to "ground":. A missing section
 * gives an empty list rather than null.
 */
using System;
using System.Collections.Generic;

using Elvevik.Utility;   // StringParser

namespace Elvevik
{
    class AirportInfo
    {
        public TimeSpan ElapsedTime { get; private set; }
        public AirportDetails Details { get; private set; }
        public AirportWeather Weather { get; private set; }
        public int Page { get; private set; }

        public IEnumerable<AirportFlight> Arrivals { get; private set; }
        public IEnumerable<AirportFlight> Departures { get; private set; }

        public AirportFlightStatistics ArrivalStats { get; private set; }
        public AirportFlightStatistics DepartureStats { get; private set; }

        private AirportInfo()
        {
        }

        /// <summary>
        /// elapsedMilliSecs and page are stored as given, so 1500 becomes an ElapsedTime of 1.5
        /// seconds. The airport and airlines are passed to each flight parse, so flights of
        /// airlines not in the list are dropped.
        /// </summary>
        public static AirportInfo FromJson(string json, long elapsedMilliSecs, Airport airport, IEnumerable<Airline> airlines, int page)
        {

            var details = AirportDetails.FromJson(json);

            var weather = AirportWeather.FromJson(json);

            // "arrivals":{"item":[
            // "departures":{"item":[

            var arrivals = new List<AirportFlight>();
            var parser = new StringParser(json);
            string arrivalsElement = null;
            if (parser.skipToEndOf("\"arrivals\":{\"item\":") && parser.extractTo("\"departures\":{\"item\":", ref arrivalsElement))
            {
                parser = new StringParser(arrivalsElement);

                string flightElement = null;

                // Each flight is cut at "}}}},", the last one of the list at "}}}}]". Cutting drops
                // the closing braces, so they are added back before parsing. Flights that fail to
                // parse are skipped.
                while (parser.skipToStartOf("{\"flight\":") && (parser.extractTo("}}}},", ref flightElement) || parser.extractTo("}}}}]", ref flightElement)))
                {
                    flightElement = flightElement + "}}}}";
                    var arrival = AirportFlight.FromJson(flightElement, true, airport, airlines);
                    if (arrival != null)
                        arrivals.Add(arrival);
                }
            }

            var departures = new List<AirportFlight>();
            parser = new StringParser(json);
            string departuresElement = null;
            if (parser.skipToEndOf("\"departures\":{\"item\":") && parser.extractTo("\"ground\":", ref departuresElement))
            {
                parser = new StringParser(departuresElement);

                string flightElement = null;

                // Same cutting as for arrivals, with each flight parsed as a departure.
                while (parser.skipToStartOf("{\"flight\":") && (parser.extractTo("}}}},", ref flightElement) || parser.extractTo("}}}}]", ref flightElement)))
                {
                    flightElement = flightElement + "}}}}";
                    var departure = AirportFlight.FromJson(flightElement, false, airport, airlines);
                    if (departure != null)
                        departures.Add(departure);
                }
            }

            // Either statistic may be null when its block is missing or malformed.
            var arrivalStats = AirportFlightStatistics.FromJson(json, true);
            var departureStats = AirportFlightStatistics.FromJson(json, false);

            return new AirportInfo()
            {
                ArrivalStats = arrivalStats,
                DepartureStats = departureStats,
                Details = details,
                ElapsedTime = TimeSpan.FromMilliseconds(elapsedMilliSecs),
                Weather = weather,
                Page = page,
                Arrivals = arrivals,
                Departures = departures
            };
        }
    }
}
