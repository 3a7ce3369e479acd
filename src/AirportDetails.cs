/*
 * Builds an airport record from a JSON text by searching for fixed key patterns with a
 * StringParser instead of a JSON library. FromJson runs one chain of searches and extractions on a
 * single parser, so the keys must appear in the order the code asks for them. Any required key
 * that is not found, or any number that fails to parse, makes the whole result null. Text fields
 * have escaped apostrophes restored, and a few values are reshaped for display. GetLocalTime
 * combines the stored UTC time with the offset read from the same JSON.
 */
using System;
using System.Globalization;
using Elvevik.Utility;

namespace Elvevik
{
    class AirportDetails
    {
        public string Name { get; private set; }
        public string City { get; private set; }
        public string Country { get; private set; }
        public string Code { get; private set; }
        public DateTime CurrentUtcTime { get; private set; }
        public int TimezoneOffset { get; private set; }
        public string TimezoneName { get; private set; }
        public string Url { get; private set; }
        public decimal? Latitude { get; private set; }
        public decimal? Longitude { get; private set; }

        /// <summary>
        /// Private so that instances only come from FromJson, which fills every property through
        /// the object initializer.
        /// </summary>
        private AirportDetails()
        {

        }

        /// <summary>
        /// Returns null as soon as any required step fails. A partly filled object is never
        /// returned.
        /// </summary>
        public static AirportDetails FromJson(string json)
        {
            StringParser parser = new StringParser(json);
            string data = null;

            if (!parser.skipToEndOf("\"timestamp\":"))
            {
                return null;
            }

            // The timestamp is read up to the next closing brace, so it must be the last value in
            // its JSON object.
            if (!parser.extractTo("}", ref data))
            {
                return null;
            }

            int currentTime;

            if (!int.TryParse(data, out currentTime))
            {
                return null;
            }

            // The integer read above is treated as Unix time in seconds.
            DateTime utcDateTime = DateTimeHelper.DateTimeFromUnixTime(currentTime);

            string name = null;

            // The search matches the whole prefix, including the opening of the details object, so
            // a "name" key elsewhere is not picked up here.
            if (!parser.skipToEndOf("{\"details\":{\"name\":\""))
            {
                return null;
            }

            if (!parser.extractTo("\"", ref name))
            {
                return null;
            }

            name = name.Replace("\\u0027", "'");

            string code = null;

            if (!parser.skipToEndOf("code\":{\"iata\":\""))
            {
                return null;
            }
            if (!parser.extractTo("\"", ref code))
            {
                return null;
            }

            decimal latitude;
            string coordinateText = null;

            if (!parser.skipToEndOf("\"latitude\":"))
            {
                return null;
            }

            if (!parser.extractTo(",", ref coordinateText))
            {
                return null;
            }

            // The invariant culture makes "." the decimal separator whatever the device locale is,
            // so "59.91" parses the same everywhere.
            if (!decimal.TryParse(coordinateText, NumberStyles.Number, CultureInfo.InvariantCulture, out latitude))
            {
                return null;
            }

            decimal longitude;

            if (!parser.skipToEndOf("\"longitude\":"))
            {
                return null;
            }

            // The coordinate text variable is reused for longitude, and the value is read up to
            // the next comma.
            if (!parser.extractTo(",", ref coordinateText))
            {
                return null;
            }

            if (!decimal.TryParse(coordinateText, NumberStyles.Number, CultureInfo.InvariantCulture, out longitude))
            {
                return null;
            }


            string country = null;

            // This first moves into the country object and then takes its "name". That avoids
            // grabbing a "name" key that comes earlier in the text.
            if (!parser.skipToEndOf("\"country\":{") || !parser.skipToEndOf("\"name\":\""))
            {
                return null;
            }

            if (!parser.extractTo("\"", ref country))
            {
                return null;
            }

            // "United States" is shortened to "USA" wherever it occurs in the country name.
            country = country.Replace("\\u0027", "'").Replace("United States", "USA");

            string city = null;

            if (!parser.skipToEndOf("\"region\":{\"city\":\""))
            {
                return null;
            }

            if (!parser.extractTo("\"", ref city))
            {
                return null;
            }

            city = city.Replace("\\u0027", "'");

            if (!parser.skipToEndOf("\"offset\":"))
            {
                return null;
            }

            // The offset is read up to the next comma and reuses the data variable. GetLocalTime
            // later adds it as seconds.
            if (!parser.extractTo(",", ref data))
            {
                return null;
            }

            int timezoneOffset = 0;

            if (!int.TryParse(data, out timezoneOffset))
            {
                return null;
            }

            string timezoneName = null;

            if (!parser.skipToEndOf("\"abbr\":\""))
            {
                return null;
            }

            if (!parser.extractTo("\"", ref timezoneName))
            {
                return null;
            }

            timezoneName = timezoneName.Replace("\\u0027", "'");

            // Abbreviations that are only a signed offset get a suffix, so "+03" becomes "+03
            // GMT".
            if (timezoneName.StartsWith("+") || timezoneName.StartsWith("-"))
            {
                timezoneName = string.Format("{0} GMT", timezoneName);
            }

            string url = null;

            if (!parser.skipToEndOf("\"url\":{\"homepage\":\""))
            {
                return null;
            }

            parser.extractTo("\"", ref url);

            url = url.Replace("\\", string.Empty).Replace("#", string.Empty);

            string statsJson = null;
            // The parser restarts from the top, so "stats" is found wherever it sits. The text
            // read into statsJson is never used.
            parser.resetPosition();

            if (parser.skipToEndOf("\"stats\":"))
            {
                parser.extractTo(",\"position\":", ref statsJson);
            }

            return new AirportDetails
            {
                City = city,
                Code = code,
                Country = country,
                CurrentUtcTime = utcDateTime,
                Latitude = latitude,
                Longitude = longitude,
                Name = name,
                TimezoneName = timezoneName,
                TimezoneOffset = timezoneOffset,
                Url = url
            };
        }

        public DateTime GetLocalTime()
        {
            // The offset is applied as seconds, so an offset of 3600 gives a local time one hour
            // after CurrentUtcTime.
            return CurrentUtcTime.AddSeconds(TimezoneOffset);
        }
    }
}
