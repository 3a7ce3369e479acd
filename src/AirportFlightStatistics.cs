/*
 * Reads delay figures for arrivals or departures from an airport response by forward text search.
 * It yields the average delay, the on-time, delayed and cancelled counts, and the delayed share.
 * Any missing key, or any value that is not an integer, returns null.
 */
using Elvevik.Utility;

namespace Elvevik
{
    class AirportFlightStatistics
    {
        public double PctFlightsDelayed { get; private set; }
        public int AvgDelayMinutes { get; private set; }
        public int OnTime { get; private set; }
        public int Delayed { get; private set; }
        public int Cancelled { get; private set; }

        private AirportFlightStatistics()
        { }

        public static AirportFlightStatistics FromJson(string json, bool arrivals)
        {
            var parser = new StringParser(json);
            // Departures are found by first skipping past "departures":{. Arrivals use the first
            // "recent" block from the start of the text.
            if (!arrivals)
            {
                if (!parser.skipToEndOf("\"departures\":{"))
                    return null;
            }

            var ret = new AirportFlightStatistics();

            string s = null;
            int val = 0;

            // Searches continue forward from "recent", so the keys must come in this order. Each
            // value ends at a comma except cancelled, which ends at a brace.
            if (!parser.skipToEndOf("\"recent\":")
                     || !parser.skipToEndOf("\"delayAvg\":")
                                        || !parser.extractTo(",", ref s) || !int.TryParse(s, out val))
                return null;
            ret.AvgDelayMinutes = val;

            if (!parser.skipToEndOf("\"onTime\":")
                                        || !parser.extractTo(",", ref s) || !int.TryParse(s, out val))
                return null;
            ret.OnTime = val;

            if (!parser.skipToEndOf("\"delayed\":")
                                        || !parser.extractTo(",", ref s) || !int.TryParse(s, out val))
                return null;
            ret.Delayed = val;

            if (!parser.skipToEndOf("\"canceled\":")
                                        || !parser.extractTo("}", ref s) || !int.TryParse(s, out val))
                return null;
            ret.Cancelled = val;

            // A fraction, not a percent: 60 on time, 30 delayed and 10 cancelled give 30/100 =
            // 0.3. With no flights it stays 0.
            int total = ret.OnTime + ret.Delayed + ret.Cancelled;
            if (total > 0)
                ret.PctFlightsDelayed = (double)ret.Delayed / total;

            return ret;
        }
    }
}
