// The replacement for the flight-data web services (a stand-in, written from the app's requests
// and parsers): the app's own data files (Country.GetAll, GetAirports, Airline.GetAll,
// FixUpCode) with the logos and airport pictures beside them, the airport search
// (Airport.ParseSearchResult), the route search (FindFlightsByLocationAndDate) and the aircraft
// pages and pictures (AircraftInfo.FromHtml, GetAircraftImage).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace FlightWeb
{
	static class OtherSites
	{
		/// <summary>
		/// A file of the app's data folder, or null when there is none. Lists are backslash
		/// separated, one a line, each line ended by CRLF.
		/// </summary>
		public static string DataFile(FlightData data, string file)
		{
			switch (file) {
				case "_countries.dat":
					return Lines(data.Airports.GroupBy(p => p.Country).OrderBy(g => g.Key).Select(g => g.Key + "\\" + g.Count()));
				case "_airlines.dat":
					return Lines(data.Airlines.OrderBy(p => p.Name).Select(p => p.Name + "\\" + p.Icao + "\\" + p.Iata + "\\" + p.Logo));
				case "_codeAsterisk.dat":
				case "_codeReplace.dat":
					return File.ReadAllText(Path.Combine(data.Folder, file));
			}
			if (!file.EndsWith(".dat")) return null;
			var country = file.Substring(0, file.Length - 4);
			var airports = data.Airports.Where(p => string.Equals(p.Country, country, StringComparison.OrdinalIgnoreCase)).OrderBy(p => p.Iata).ToList();
			// code\name\area, the area being the city.
			return airports.Count == 0 ? null : Lines(airports.Select(p => p.Iata + "\\" + p.Name + "\\" + p.City));
		}

		static string Lines(System.Collections.Generic.IEnumerable<string> lines)
		{
			return string.Concat(lines.Select(p => p + "\r\n"));
		}

		/// <summary>An airline's logo, found by the last part of its logo address.</summary>
		public static byte[] Logo(FlightData data, string file)
		{
			var airline = data.Airlines.FirstOrDefault(p => p.Logo.EndsWith("/" + file, StringComparison.OrdinalIgnoreCase));
			return airline == null ? null : Png.ForCode(airline.Icao, 64, 64, 64);
		}

		/// <summary>An airport's picture: images/OSL.png.</summary>
		public static byte[] AirportImage(FlightData data, string file)
		{
			var airport = file.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? data.FindAirport(file.Substring(0, file.Length - 4)) : null;
			return airport == null ? null : Png.ForCode(airport.Iata, 320, 200, 120);
		}

		/// <summary>
		/// The airport search: one airport a line, "apt CODE City, Country - Name", matched by
		/// code, city or name with spaces ignored (the app sends the text without them), listed
		/// by name as a type-ahead lists them (the app puts them in its own order).
		/// </summary>
		public static string TypeAhead(FlightData data, string sofar, int max)
		{
			Func<string, string> squash = s => (s ?? "").Replace(" ", "").ToUpperInvariant();
			var text = squash(sofar);
			if (text.Length == 0) return "";
			var found = data.Airports
				.Where(p => p.Iata.StartsWith(text) || p.Icao == text || squash(p.City).Contains(text) || squash(p.Name).Contains(text))
				.OrderBy(p => p.Name).Take(max);
			return string.Concat(found.Select(p => "apt " + p.Iata + " " + p.City + ", " + p.Country + " - " + p.Name + "\n"));
		}

		/// <summary>
		/// The route search: direct flights between two airports whose local departure date lies
		/// between dateFrom and dateTo (d/M/yyyy), canceled ones left out. Each flight object
		/// starts with "quality", which the client splits on; dTime and aTime are local times.
		/// </summary>
		public static string RouteSearch(FlightData data, string flyFrom, string to, string dateFrom, string dateTo, DateTime now)
		{
			var from = data.FindAirport(flyFrom);
			var dest = data.FindAirport(to);
			var first = ParseDate(dateFrom);
			var last = ParseDate(dateTo);
			var flights = data.Flights(now)
				.Where(p => p.From == from && p.To == dest && !p.Canceled && (first == null || p.LocalDate >= first) && (last == null || p.LocalDate <= last))
				.OrderBy(p => p.ScheduledDeparture).ToList();

			var results = flights.Select(f => {
				var dTime = FlightData.Unix(f.From.ToLocal(f.ScheduledDeparture));
				var aTime = FlightData.Unix(f.To.ToLocal(f.ScheduledArrival));
				var km = Math.Round(f.DistanceKm, 1);
				var price = (int)Math.Round(39 + km * 0.09);
				return new {
					quality = Math.Round(f.Row.Minutes * 0.9 + price * 0.3, 1),
					id = f.Id.ToString("x"),
					flyFrom = f.From.Iata, flyTo = f.To.Iata, cityFrom = f.From.City, cityTo = f.To.City,
					countryFrom = new { code = f.From.CountryCode, name = f.From.Country },
					countryTo = new { code = f.To.CountryCode, name = f.To.Country },
					dTime, dTimeUTC = FlightData.Unix(f.ScheduledDeparture), aTime, aTimeUTC = FlightData.Unix(f.ScheduledArrival),
					fly_duration = string.Format("{0}h {1}m", f.Row.Minutes / 60, f.Row.Minutes % 60),
					distance = km, price, airlines = new[] { f.Airline.Iata },
					route = new[] {
						new {
							id = f.Id.ToString("x") + "_0", flyFrom = f.From.Iata, flyTo = f.To.Iata, cityFrom = f.From.City, cityTo = f.To.City,
							dTime, dTimeUTC = FlightData.Unix(f.ScheduledDeparture), aTime, aTimeUTC = FlightData.Unix(f.ScheduledArrival),
							airline = f.Airline.Iata, flight_no = int.Parse(f.Row.Number, CultureInfo.InvariantCulture),
							operating_carrier = f.Airline.Iata, @return = 0,
						},
					},
					booking_token = Convert.ToBase64String(Encoding.ASCII.GetBytes(f.Id + ":" + price)),
				};
			}).ToList();

			return FlightWebServer.Json(new {
				search_id = FlightData.Hash(flyFrom + to + dateFrom + dateTo).ToString("x8"),
				currency = "EUR", fx_rate = 1,
				data = results,
				_results = results.Count,
			});
		}

		/// <summary>A day-first date, d/M/yyyy; null for any other form.</summary>
		static DateTime? ParseDate(string s)
		{
			var parts = (s ?? "").Split('/');
			if (parts.Length == 3 && int.TryParse(parts[0], out var d) && int.TryParse(parts[1], out var m) && int.TryParse(parts[2], out var y)
				&& m >= 1 && m <= 12 && d >= 1 && y >= 1 && y <= 9999 && d <= DateTime.DaysInMonth(y, m))
				return new DateTime(y, m, d);
			return null;
		}

		/// <summary>
		/// The aircraft page: heading "LONG NAME (TAIL)", title/value pairs, dates as dd-MM-yy and
		/// the picture's getImage.php address (with its ampersands encoded, as in HTML).
		/// </summary>
		public static string AircraftPage(FlightData data, AircraftData a, DateTime now)
		{
			var airline = data.Airlines.FirstOrDefault(p => p.Icao == a.Operator);
			Func<string, string, string> cell = (title, value) =>
				"<td><span class=\"title\">" + title + "</span><span class=\"value\">" + value + "</span></td>\n";
			Func<DateTime, string> date = d => d.ToString("dd-MM-yy", CultureInfo.InvariantCulture);
			var age = ((now - a.FirstFlight).TotalDays / 365.25).ToString("0.0", CultureInfo.InvariantCulture) + " years";

			return "<!DOCTYPE html>\n<html><head><title>" + a.Tail + " - " + Fr24.Html(a.LongName) + "</title></head><body>\n" +
				"<h1>" + Fr24.Html(a.LongName) + " (" + a.Tail + ")</h1>\n" +
				"<img class=\"aircraft-photo\" src=\"https://planefinder.net/flightstat/v1/getImage.php?airlineCode=" + a.Operator +
				"&amp;aircraftType=" + a.Type + "&amp;skipFuzzy=1\" alt=\"" + a.Tail + "\">\n<table class=\"aircraft-details\"><tr>\n" +
				cell("Registration", a.Tail) + cell("Model", a.Type) + cell("Series", Fr24.Html(a.Series)) + "</tr><tr>\n" +
				cell("Construction No.", a.ConstructionNumber) + cell("ADSHEX", a.AdsHex) + cell("Age", age) + "</tr><tr>\n" +
				cell("Jet engines ", a.Engines.ToString(CultureInfo.InvariantCulture)) +
				cell("Airline name", airline == null ? "-" : "<a href=\"/data/airline/" + airline.Icao + "\" title=\"" + Fr24.Html(airline.Name) + "\">" + Fr24.Html(airline.Name) + "</a>") +
				"</tr><tr>\n" + cell("First flight", date(a.FirstFlight)) + cell("Rollout", date(a.Rollout)) +
				cell("Delivered", date(a.Delivered)) + cell("Registered", date(a.Registered)) + "</tr></table>\n</body></html>\n";
		}

		/// <summary>The aircraft picture of an airline (ICAO or IATA code) and type, if it flies one.</summary>
		public static byte[] AircraftImage(FlightData data, string airlineCode, string type)
		{
			var airline = data.FindAirline(airlineCode);
			var known = airline != null && data.Aircraft.Any(p => p.Operator == airline.Icao && string.Equals(p.Type, type, StringComparison.OrdinalIgnoreCase));
			return known ? Png.ForCode(airline.Icao + type, 320, 180, 110) : null;
		}
	}
}
