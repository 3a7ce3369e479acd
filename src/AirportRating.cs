/*
 * Builds an airport rating from a web page's HTML by finding ten labelled figures and parsing each
 * one as an integer. FromHtml is the only way to get an instance, because the constructor is
 * private. It returns either a fully filled rating or null: a missing marker, a missing terminator
 * or a non-integer value in any one of the ten sections discards the whole result.
 */
using Elvevik.Utility;

namespace Elvevik
{
	internal class AirportRating
	{
		/// <summary>
		/// The overall figure is read from a data-value attribute up to its closing quote. The nine
		/// category figures are read from list-item text up to a percent sign, so a span holding
		/// 85% stores 85. resetPosition is called before each category search rather than carrying
		/// on from the previous match.
		/// </summary>
		public static AirportRating FromHtml(string html)
		{
			var rating = new AirportRating();

			var parser = new StringParser(html);
			string text = null;
			// value is reused by every section and is copied into a property only after TryParse
			// succeeds, so a failed parse never reaches the rating.
			int value;

			// Overall rating
			if (!parser.skipToEndOf("id=\"rating-overall2\" data-value=\"") || !parser.extractTo("\"", ref text) || !int.TryParse(text, out value)) return null;
			rating.OverallRating = value;

			// Getting to the airport
			parser.resetPosition();
			if (!parser.skipToEndOf("<li> Getting to the airport <span class=\"pull-right\">") || !parser.extractTo("%", ref text) || !int.TryParse(text, out value)) return null;
			rating.GettingTo = value;

			// Check-in
			parser.resetPosition();
			if (!parser.skipToEndOf("<li> Check-in <span class=\"pull-right\">") || !parser.extractTo("%", ref text) || !int.TryParse(text, out value)) return null;
			rating.CheckIn = value;

			// Security check
			parser.resetPosition();
			if (!parser.skipToEndOf("<li> Security check <span class=\"pull-right\">") || !parser.extractTo("%", ref text) || !int.TryParse(text, out value)) return null;
			rating.SecurityCheck = value;

			// Terminal facilities
			parser.resetPosition();
			if (!parser.skipToEndOf("<li> Terminal facilities <span class=\"pull-right\">") || !parser.extractTo("%", ref text) || !int.TryParse(text, out value)) return null;
			rating.TerminalFacilities = value;

			// WiFi
			parser.resetPosition();
			if (!parser.skipToEndOf("<li> WiFi <span class=\"pull-right\">") || !parser.extractTo("%", ref text) || !int.TryParse(text, out value)) return null;
			rating.WiFi = value;

			// Food and retail services
			parser.resetPosition();
			if (!parser.skipToEndOf("<li> Food and retail services <span class=\"pull-right\">") ||
				!parser.extractTo("%", ref text) || !int.TryParse(text, out value)) return null;
			rating.FoodRetailServices = value;

			// Immigration/customs
			parser.resetPosition();
			if (!parser.skipToEndOf("<li> Immigration/customs <span class=\"pull-right\">") || !parser.extractTo("%", ref text) || !int.TryParse(text, out value)) return null;
			rating.ImmigrationCustoms = value;

			// Lounge
			parser.resetPosition();
			if (!parser.skipToEndOf("<li> Lounge <span class=\"pull-right\">") || !parser.extractTo("%", ref text) || !int.TryParse(text, out value)) return null;
			rating.Lounge = value;

			// Baggage claim
			parser.resetPosition();
			if (!parser.skipToEndOf("<li> Baggage claim <span class=\"pull-right\">") || !parser.extractTo("%", ref text) || !int.TryParse(text, out value)) return null;
			rating.BaggageClaim = value;

			// Reached only when all ten sections parsed, so no property is left at its default of
			// zero because a lookup failed.
			return rating;
		}

		private AirportRating() { }

		/// <summary>
		/// Each score is stored as found in the page; none of these values is checked against any
		/// range here.
		/// </summary>
		public int OverallRating { get; private set; }
		public int GettingTo { get; private set; }
		public int CheckIn { get; private set; }
		public int SecurityCheck { get; private set; }
		public int TerminalFacilities { get; private set; }
		public int WiFi { get; private set; }
		public int FoodRetailServices { get; private set; }
		public int ImmigrationCustoms { get; private set; }
		public int Lounge { get; private set; }
		public int BaggageClaim { get; private set; }
	}
}
