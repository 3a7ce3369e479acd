/*
 * Extracts current airport weather from a JSON response by plain text searching instead of a JSON
 * parser. FromJson first cuts out the text between the weather key and the elevation key. It then
 * walks that fragment with a fresh parser through the fields in a fixed order, with no resets
 * between searches. A missing marker or terminator anywhere returns null, but a value that is
 * present and fails to parse only leaves its nullable property empty.
 */
using System;
using System.Globalization;
using Elvevik.Utility;

namespace Elvevik
{
	internal class AirportWeather
	{
		public static AirportWeather FromJson(string json)
		{
			var parser = new StringParser(json);
			string text = null;
			int value;

			// metar
			if (!parser.skipToEndOf("\"weather\":") || !parser.extractTo("\"elevation\":", ref text))
			{
				return null;
			}

			// Later searches use short generic markers such as "text", "fahrenheit" and "mi",
			// which only make sense within this weather fragment.
			parser = new StringParser(text);

			var weather = new AirportWeather();

			if (!parser.skipToEndOf("\"metar\":\"") || !parser.extractTo("\"", ref text)) return null;
			// Backslashes are stripped from the METAR text, which removes JSON escape characters
			// left behind by the raw text extraction.
			weather.Metar = text.Replace("\\", string.Empty);

			// dewpoint - celisus
			if (!parser.skipToEndOf("\"dewpoint\":{\"celsius\":") || !parser.extractTo(",", ref text)) return null;
			// A value is stored only after a successful parse, so a non-numeric value such as null
			// leaves the property null instead of failing the whole result.
			if (int.TryParse(text, out value)) weather.DewPointC = value;

			// dewpoint - fahrenheit
			if (!parser.skipToEndOf("\"fahrenheit\":") || !parser.extractTo("}", ref text)) return null;
			if (int.TryParse(text, out value)) weather.DewPointF = value;

			// humidity 
			if (!parser.skipToEndOf("\"humidity\":") || !parser.extractTo(",", ref text)) return null;
			if (int.TryParse(text, out value)) weather.Humidity = value;

			// pressure - inches
			if (!parser.skipToEndOf("\"hg\":") || !parser.extractTo(",", ref text)) return null;
			// Inches come with decimals, as in 29.92, and are kept to the nearest whole inch.
			if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var inches)) weather.PressureInches = (int)Math.Round(inches);

			// pressure - millibars
			if (!parser.skipToEndOf("\"hpa\":") || !parser.extractTo("}", ref text)) return null;
			// Millibars are parsed as an integer, so a decimal value such as 1013.2 leaves
			// PressureMillibars null.
			if (int.TryParse(text, out value)) weather.PressureMillibars = value;

			// sky condition
			if (!parser.skipToEndOf("\"sky\":{\"condition\":{\"text\":\"") || !parser.extractTo("\"", ref text)) return null;
			weather.SkyCondition = text;

			// visibility - km
			if (!parser.skipToEndOf("\"visibility\":{\"km\":") || !parser.extractTo(",", ref text)) return null;
			// Visibility also uses int.TryParse, so a fractional distance such as 9.7 leaves the
			// property null.
			if (int.TryParse(text, out value)) weather.VisibilityKm = value;

			// visibility - miles
			if (!parser.skipToEndOf("\"mi\":") || !parser.extractTo(",", ref text)) return null;
			if (int.TryParse(text, out value)) weather.VisibilityMiles = value;

			// wind - direction and text
			if (!parser.skipToEndOf("\"wind\":{\"direction\":{\"degree\":") || !parser.extractTo(",", ref text)) return null;
			if (int.TryParse(text, out value)) weather.WindDegrees = value;
			if (!parser.skipToEndOf("\"text\":") || !parser.extractTo("}", ref text)) return null;
			// The direction text is taken up to the closing brace with its quotes removed. A JSON
			// null arrives as the literal word null and is kept out of WindDirection.
			text = text.Replace("\"", string.Empty);
			if (text != "null") weather.WindDirection = text;

			// wind - speed and text
			if (!parser.skipToEndOf("\"speed\":{\"kmh\":") || !parser.extractTo(",", ref text)) return null;
			if (int.TryParse(text, out value)) weather.WindSpeedKph = value;
			if (!parser.skipToEndOf("\"kts\":") || !parser.extractTo(",", ref text)) return null;
			if (int.TryParse(text, out value)) weather.WindSpeedKnots = value;
			if (!parser.skipToEndOf("\"mph\":") || !parser.extractTo(",", ref text)) return null;
			if (int.TryParse(text, out value)) weather.WindSpeedMph = value;
			if (!parser.skipToEndOf("\"text\":") || !parser.extractTo("}", ref text)) return null;
			// Besides removing quotes, every occurrence of Mod is expanded, so a speed text of
			// "Mod" becomes Moderate.
			text = text.Replace("\"", string.Empty).Replace("Mod", "Moderate");
			if (text != "null") weather.WindSpeed = text;

			// temp - celisus
			if (!parser.skipToEndOf("\"temp\":{\"celsius\":") || !parser.extractTo(",", ref text)) return null;
			if (int.TryParse(text, out value)) weather.TempC = value;

			// temp - fahrenheit
			if (!parser.skipToEndOf("\"fahrenheit\":") || !parser.extractTo("}", ref text)) return null;
			if (int.TryParse(text, out value)) weather.TempF = value;

			return weather;
		}

		private AirportWeather() { }

		/// <summary>
		/// Unlike the numeric properties, Metar and SkyCondition are set whenever their markers are
		/// found, even to an empty string.
		/// </summary>
		public string Metar { get; private set; }

		public int? DewPointC { get; private set; }
		public int? DewPointF { get; private set; }

		public int? Humidity { get; private set; }

		/// <summary>
		/// Holds whole inches after rounding. Math.Round on a decimal rounds half to even by
		/// default, so 29.92 becomes 30 and 30.5 becomes 30.
		/// </summary>
		public int? PressureInches { get; private set; }
		public int? PressureMillibars { get; private set; }

		public string SkyCondition { get; private set; }

		public int? VisibilityMiles { get; private set; }
		public int? VisibilityKm { get; private set; }

		public string WindDirection { get; private set; }
		public int? WindDegrees { get; private set; }

		public string WindSpeed { get; private set; }
		public int? WindSpeedKph { get; private set; }
		public int? WindSpeedKnots { get; private set; }
		public int? WindSpeedMph { get; private set; }

		public int? TempF { get; private set; }

		public int? TempC { get; private set; }
	}
}
