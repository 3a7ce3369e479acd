// The replacement for the flight-data web services (a stand-in, written from the app's requests
// and parsers): the flight-radar site - an airport's boards, details, weather and statistics
// (AirportInfo and the parsers it calls), flights by number (FindFlightsByNumber), the airport
// page with its picture and the reviews page (AirportRating).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

namespace FlightWeb
{
	static class Fr24
	{
		/// <summary>
		/// airport.json: details, the arrivals and departures boards and weather. The text parsers
		/// rely on this key order: the request's timestamp first, details (stats before position),
		/// then the schedule (arrivals, departures, ground), weather (ending at elevation) and
		/// last of all the "airlines" key, where the client stops reading.
		/// </summary>
		public static string AirportJson(FlightData data, AirportData airport, int page, int limit, long timestamp, DateTime now)
		{
			var flights = data.Flights(now).ToList();
			var arrivals = flights.Where(p => p.To == airport).ToList();
			var departures = flights.Where(p => p.From == airport).ToList();

			var request = new Dictionary<string, object> {
				["callback"] = null, ["code"] = airport.Iata, ["limit"] = limit, ["page"] = page, ["plugin"] = new string[0],
				["plugin-setting"] = new { schedule = new { mode = "", timestamp } }, ["token"] = "",
			};
			var details = new {
				name = airport.Name,
				code = new { iata = airport.Iata, icao = airport.Icao },
				stats = new {
					arrivals = new { recent = Recent(arrivals, p => p.ArrivalDelay, p => p.ScheduledArrival, p => p.PhaseAt(now) == Phase.Landed, now) },
					departures = new { recent = Recent(departures, p => p.DepartureDelay, p => p.ScheduledDeparture, p => p.PhaseAt(now) != Phase.Scheduled, now) },
				},
				position = Position(airport),
				timezone = Timezone(airport),
				url = new { homepage = airport.Homepage, webcam = (string)null, wikipedia = (string)null },
				visible = true,
			};
			var schedule = new {
				arrivals = Board(arrivals, p => p.ScheduledArrival, true, page, limit, now),
				departures = Board(departures, p => p.ScheduledDeparture, false, page, limit, now),
				ground = new { item = new { current = 0, total = 0, limit }, page = new { current = 1, total = 0 }, data = new object[0] },
			};
			var airlines = flights.Where(p => p.From == airport || p.To == airport).Select(p => p.Airline).Distinct()
				.Select(p => new { name = p.Name, code = new { iata = p.Iata, icao = p.Icao } });

			return FlightWebServer.Json(new {
				result = new {
					request,
					response = new {
						airport = new { pluginData = new { details, schedule, weather = Weather(airport, now) } },
						airlines,
					},
				},
			});
		}

		/// <summary>
		/// One board. Page 1 holds the first limit flights scheduled from now on, page 2 the next;
		/// page -1 (and page 0, the same) the last limit flights before now, -2 those before them.
		/// </summary>
		static object Board(List<Flight> flights, Func<Flight, DateTime> scheduled, bool arrivals, int page, int limit, DateTime now)
		{
			var sorted = flights.OrderBy(scheduled).ThenBy(p => p.Code).ToList();
			var later = sorted.Where(p => scheduled(p) >= now).ToList();
			var earlier = sorted.Where(p => scheduled(p) < now).ToList();
			List<Flight> items;
			int pages;
			if (page >= 1) {
				items = later.Skip((page - 1) * limit).Take(limit).ToList();
				pages = (later.Count + limit - 1) / limit;
			} else {
				var end = earlier.Count - (Math.Max(1, -page) - 1) * limit;
				var start = Math.Max(0, end - limit);
				items = end > 0 ? earlier.GetRange(start, end - start) : new List<Flight>();
				pages = (earlier.Count + limit - 1) / limit;
			}
			return new {
				item = new { current = items.Count, total = flights.Count, limit },
				page = new { current = page, total = pages },
				data = items.Select(p => new { flight = FlightJson(p, arrivals, now) }),
			};
		}

		/// <summary>The last 24 hours at one end: on time, delayed (over 15 minutes) and canceled.</summary>
		static object Recent(List<Flight> flights, Func<Flight, int> delay, Func<Flight, DateTime> scheduled, Func<Flight, bool> happened, DateTime now)
		{
			var recent = flights.Where(p => scheduled(p) <= now && scheduled(p) > now.AddHours(-24)).ToList();
			var done = recent.Where(p => !p.Canceled && happened(p)).ToList();
			var delayed = done.Count(p => delay(p) > 15);
			var canceled = recent.Count(p => p.Canceled);
			var all = Math.Max(1, done.Count + canceled);
			return new {
				delayIndex = Math.Round(1 + 4.0 * delayed / all, 1),
				delayAvg = done.Count == 0 ? 0 : (int)Math.Round(done.Average(p => Math.Max(0, delay(p)))),
				percentage = new { delayed = Math.Round((double)delayed / all, 2), canceled = Math.Round((double)canceled / all, 2) },
				quantity = new { onTime = done.Count - delayed, delayed, canceled },
			};
		}

		/// <summary>
		/// One flight as both the boards and the flight list write it. Its last member, time,
		/// ends in "}}}" (time, its last object, the flight), which the clients' cutting relies on.
		/// </summary>
		public static object FlightJson(Flight f, bool arrivalSide, DateTime now)
		{
			var phase = f.PhaseAt(now);
			var known = f.EstimatesKnown(now);
			var at = arrivalSide ? f.To : f.From;
			string generic, color;
			DateTime? eventTime = null;
			if (phase == Phase.Canceled) {
				generic = "canceled"; color = "red";
			} else if (phase == Phase.Scheduled && !arrivalSide) {
				var late = known && f.DepartureDelay > 10;
				generic = late ? "delayed" : "scheduled"; color = late ? "yellow" : "gray";
				eventTime = late ? f.ActualDeparture : (DateTime?)null;
			} else if (phase == Phase.Scheduled || phase == Phase.Airborne && arrivalSide) {
				generic = known ? "estimated" : "scheduled";
				color = !known ? "gray" : f.ArrivalDelay > 10 ? "yellow" : phase == Phase.Airborne ? "green" : "gray";
				eventTime = known ? f.ActualArrival : (DateTime?)null;
			} else if (!arrivalSide) {
				generic = "departed"; color = f.DepartureDelay > 10 ? "yellow" : "green"; eventTime = f.ActualDeparture;
			} else {
				generic = "landed"; color = f.ArrivalDelay > 10 ? "yellow" : "green"; eventTime = f.ActualArrival;
			}
			var text = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(generic) +
				(eventTime == null ? "" : " " + at.ToLocal(eventTime.Value).ToString("HH:mm", CultureInfo.InvariantCulture));

			return new {
				identification = new {
					id = f.Id.ToString("x"), row = f.Id,
					number = new { @default = f.Code, alternative = (string)null },
					callsign = f.Callsign,
					codeshare = f.Row.Codeshares.Length == 0 ? null : f.Row.Codeshares,
				},
				status = new {
					live = phase == Phase.Airborne, text, icon = color, estimated = (string)null, ambiguous = false,
					generic = new {
						status = new { text = generic, type = arrivalSide ? "arrival" : "departure", color, diverted = (string)null },
						eventTime = new { utc = Unix(eventTime), local = Unix(eventTime?.AddSeconds(at.OffsetSeconds)) },
					},
				},
				aircraft = new {
					model = new { code = f.Aircraft?.Type, text = f.Aircraft?.Model },
					registration = f.Aircraft?.Tail, hex = f.Aircraft?.AdsHex?.ToLowerInvariant(),
				},
				owner = AirlineJson(f.Airline),
				airline = AirlineJson(f.Airline),
				airport = new {
					origin = AirportJson(f.From, new { terminal = f.DepartureTerminal, baggage = (string)null, gate = known ? f.DepartureGate : null }),
					destination = AirportJson(f.To, new { terminal = f.ArrivalTerminal, baggage = known ? f.Baggage : null, gate = known ? f.ArrivalGate : null }),
					real = (object)null,
				},
				time = new {
					scheduled = new { departure = Unix(f.ScheduledDeparture), arrival = Unix(f.ScheduledArrival) },
					real = new { departure = Unix(f.RealDeparture(now)), arrival = Unix(f.RealArrival(now)) },
					estimated = new { departure = Unix(f.EstimatedDeparture(now)), arrival = Unix(f.EstimatedArrival(now)) },
					other = new { eta = Unix(f.RealArrival(now) ?? f.EstimatedArrival(now)), duration = f.Row.Minutes * 60 },
				},
			};
		}

		static long? Unix(DateTime? utc) { return utc == null ? (long?)null : FlightData.Unix(utc.Value); }

		static object AirlineJson(AirlineData a) { return new { name = a.Name, code = new { iata = a.Iata, icao = a.Icao } }; }

		static object AirportJson(AirportData a, object info)
		{
			return new {
				name = a.Name,
				code = new { iata = a.Iata, icao = a.Icao },
				position = Position(a),
				timezone = Timezone(a),
				visible = true,
				website = a.Homepage,
				info,
			};
		}

		static object Position(AirportData a)
		{
			return new {
				latitude = a.Latitude, longitude = a.Longitude, altitude = a.ElevationFt,
				country = new { code = a.CountryCode, name = a.Country },
				region = new { city = a.City },
			};
		}

		static object Timezone(AirportData a)
		{
			var offset = TimeSpan.FromSeconds(a.OffsetSeconds);
			return new {
				name = a.TimezoneName, offset = a.OffsetSeconds,
				offsetHours = (offset < TimeSpan.Zero ? "-" : "") + offset.ToString("h\\:mm", CultureInfo.InvariantCulture),
				abbr = a.TimezoneAbbr, abbrName = a.TimezoneAbbrName, isDst = false,
			};
		}

		/// <summary>
		/// The weather at an airport for the current hour, made up from its latitude, the season,
		/// the local time of day and a hash.
		/// </summary>
		static object Weather(AirportData a, DateTime now)
		{
			var hour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Utc);
			var h = FlightData.Hash(a.Icao + hour.ToString("yyyyMMddHH", CultureInfo.InvariantCulture));
			var season = Math.Cos((now.DayOfYear - 200) / 365.0 * 2 * Math.PI);
			var daily = -3 * Math.Cos((a.ToLocal(now).Hour - 3) / 24.0 * 2 * Math.PI);
			var temp = (int)Math.Round(18 - 0.5 * (a.Latitude - 36) + (7 + 0.12 * (a.Latitude - 36)) * season + daily + h % 5 - 2.0);
			var dew = temp - 1 - (int)(h / 5 % 6);
			var humidity = (int)Math.Round(100 * Math.Exp(17.625 * dew / (243.04 + dew) - 17.625 * temp / (243.04 + temp)));
			var hpa = 995 + (int)(h / 30 % 35);
			var kts = (int)(h / 1000 % 24);
			var degree = kts == 0 ? 0 : (int)(h / 24000 % 36 + 1) * 10;
			var cover = (int)(h / 900000 % 5);
			var precipitation = cover >= 3 && h / 7 % 3 == 0;
			var sky = precipitation ? (temp <= 0 ? "Light snow" : "Light rain") : new[] { "Clear", "Few clouds", "Scattered clouds", "Broken clouds", "Overcast" }[cover];
			var km = precipitation ? 5 : 10;
			var points = new[] { "N", "NNE", "NE", "ENE", "E", "ESE", "SE", "SSE", "S", "SSW", "SW", "WSW", "W", "WNW", "NW", "NNW" };
			var windText = kts == 0 ? "Calm" : kts < 11 ? "Light breeze" : kts < 17 ? "Mod breeze" : kts < 22 ? "Fresh breeze" : "Strong breeze";
			Func<int, string> metarTemp = t => (t < 0 ? "M" : "") + Math.Abs(t).ToString("00");
			var metar = string.Format(CultureInfo.InvariantCulture, "{0} {1:ddHHmm}Z {2:000}{3:00}KT {4} {5}{6} {7}/{8} Q{9}",
				a.Icao, hour, degree, kts, km >= 10 ? "9999" : (km * 1000).ToString("0000"),
				precipitation ? (temp <= 0 ? "-SN " : "-RA ") : "", new[] { "NSC", "FEW040", "SCT030", "BKN025", "OVC015" }[cover],
				metarTemp(temp), metarTemp(dew), hpa);
			Func<int, int> fahrenheit = c => (int)Math.Round(c * 9 / 5.0 + 32);

			return new {
				metar, time = FlightData.Unix(hour), qnh = hpa,
				dewpoint = new { celsius = dew, fahrenheit = fahrenheit(dew) },
				humidity,
				pressure = new { hg = Math.Round(hpa * 0.02953, 2), hpa },
				sky = new { condition = new { text = sky }, visibility = new { km, mi = (int)Math.Round(km * 0.6214), nmi = (int)Math.Round(km * 0.54) } },
				wind = new {
					direction = new { degree, text = kts == 0 ? null : points[(degree * 16 + 180) / 360 % 16] },
					speed = new { kmh = (int)Math.Round(kts * 1.852), kts, mph = (int)Math.Round(kts * 1.151), text = windText },
				},
				temp = new { celsius = temp, fahrenheit = fahrenheit(temp) },
				elevation = new { m = (int)Math.Round(a.ElevationFt * 0.3048), ft = a.ElevationFt },
				cached = FlightData.Unix(now),
			};
		}

		/// <summary>
		/// flight/list.json?query=N7101: the flights of one number, newest first. The client cuts
		/// the list from "data": to the first "}}}],", so data is not the last member.
		/// </summary>
		public static string FlightListJson(FlightData data, string query, DateTime now)
		{
			query = (query ?? "").Replace(" ", "").ToUpperInvariant();
			var found = data.Flights(now).Where(p => p.Code == query || p.Callsign == query)
				.OrderByDescending(p => p.ScheduledDeparture).ToList();
			return FlightWebServer.Json(new {
				result = new {
					request = new { callback = (string)null, fetchBy = "flight", limit = 100, page = 1, query, token = "" },
					response = new {
						item = new { current = found.Count, total = found.Count, limit = 100 },
						page = new { current = 1, total = 1 },
						timestamp = FlightData.Unix(now),
						data = found.Select(p => FlightJson(p, true, now)),
						aircraftInfo = (object)null,
						aircraftImages = new object[0],
					},
				},
			});
		}

		/// <summary>The airport's page; the app reads only its picture's address.</summary>
		public static string AirportPage(AirportData a, string imageUrl)
		{
			return "<!DOCTYPE html>\n<html><head><title>" + Html(a.Name) + " (" + a.Iata + "/" + a.Icao + ")</title></head><body>\n" +
				"<h1>" + Html(a.Name) + "</h1>\n<p>" + Html(a.City) + ", " + Html(a.Country) + "</p>\n" +
				"<img class=\"img-airport img-responsive\" src=\"" + imageUrl + "\" alt=\"" + Html(a.Name) + "\">\n" +
				"<p><a href=\"/data/airports/" + a.Iata.ToLowerInvariant() + "/reviews\">Reviews</a></p>\n</body></html>\n";
		}

		/// <summary>
		/// The reviews page: the overall score as a percentage (the average 1-10 score times 10) and each
		/// category as a percentage (an average 1-5 score times 20). An airport without reviews has no rating block.
		/// </summary>
		public static string ReviewsPage(FlightData data, AirportData a)
		{
			var reviews = data.Reviews.Where(p => p.Airport == a.Iata).OrderByDescending(p => p.Date).ToList();
			var sb = new StringBuilder();
			sb.Append("<!DOCTYPE html>\n<html><head><title>" + Html(a.Name) + " reviews</title></head><body>\n");
			sb.Append("<h1>" + Html(a.Name) + " reviews</h1>\n");
			if (reviews.Count == 0) {
				sb.Append("<p>No reviews yet. Be the first to review this airport.</p>\n");
			} else {
				var overall = (int)Math.Round(reviews.Average(p => p.Overall) * 10);
				sb.Append("<div class=\"rating\"><span id=\"rating-overall2\" data-value=\"" + overall + "\">" + overall + "%</span>, " +
					reviews.Count + " reviews</div>\n<ul class=\"rating-categories\">\n");
				var names = new[] { "Getting to the airport", "Check-in", "Security check", "Terminal facilities", "WiFi",
					"Food and retail services", "Immigration/customs", "Lounge", "Baggage claim" };
				for (int i = 0; i < names.Length; i++)
					sb.Append("<li> " + names[i] + " <span class=\"pull-right\">" + (int)Math.Round(reviews.Average(p => p.Scores[i]) * 20) + "%</span></li>\n");
				sb.Append("</ul>\n");
				foreach (var r in reviews)
					sb.Append("<div class=\"review\"><b>" + Html(r.Author) + "</b> " + r.Date.ToString("d MMM yyyy", CultureInfo.InvariantCulture) +
						" <span class=\"score\">" + r.Overall + "</span><p>" + Html(r.Comment) + "</p></div>\n");
			}
			sb.Append("</body></html>\n");
			return sb.ToString();
		}

		public static string Html(string s) { return WebUtility.HtmlEncode(s); }
	}
}
