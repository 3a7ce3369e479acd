// The replacement for the flight-data web services (a stand-in, written from the app's requests
// and parsers): the flight-status site - the tracker page (GetFlightId and AircraftTravelParms),
// the live status (FlightInfo.FromUpdatedJson), the details page with the tail number, and the
// terminals and gates.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace FlightWeb
{
	static class FlightStats
	{
		const string LocalFormat = "MM/dd/yyyy HH:mm:ss";

		/// <summary>
		/// The flights of one airline code (in the site's own form only) and number.
		/// </summary>
		public static List<Flight> FlightsOf(FlightData data, string code, string number, DateTime now)
		{
			var airline = data.FindAirline(code);
			if (airline == null || !data.IsSiteCode(airline, code) || number == null) return new List<Flight>();
			return data.Flights(now).Where(p => p.Airline == airline && p.Row.Number == number.Trim()).OrderBy(p => p.ScheduledDeparture).ToList();
		}

		/// <summary>
		/// The tracker page: its state follows "__NEXT_DATA__ = " up to "module={}". otherDays
		/// lists the number's flights of every day held, by local departure date ("05-Mar"); each
		/// flight's url ends with "&amp;flightId=ID". flight is the one asked for by flightId, or
		/// else the one on the date asked for; its track and the "Flight Time" columns follow.
		/// </summary>
		public static string TrackerPage(FlightData data, string code, string number, int? year, int? month, int? day, long? flightId, DateTime now)
		{
			var flights = FlightsOf(data, code, number, now);
			Flight flight = null;
			if (flightId != null)
				flight = flights.FirstOrDefault(p => p.Id == flightId);
			else if (year != null && month != null && day != null)
				flight = flights.FirstOrDefault(p => p.LocalDate.Year == year && p.LocalDate.Month == month && p.LocalDate.Day == day);

			var otherDays = flights.GroupBy(p => p.LocalDate).Select(g => new {
				date1 = g.Key.ToString("dd-MMM", CultureInfo.InvariantCulture),
				date2 = g.Key.ToString("ddd", CultureInfo.InvariantCulture),
				year = g.Key.Year.ToString(CultureInfo.InvariantCulture),
				flights = g.Select(p => new {
					departureTime = new { time24 = p.From.ToLocal(p.ScheduledDeparture).ToString("HH:mm", CultureInfo.InvariantCulture) },
					arrivalTime = new { time24 = p.To.ToLocal(p.ScheduledArrival).ToString("HH:mm", CultureInfo.InvariantCulture) },
					departureAirport = new { fs = p.From.Iata, city = p.From.City },
					arrivalAirport = new { fs = p.To.Iata, city = p.To.City },
					url = string.Format(CultureInfo.InvariantCulture, "/flight-tracker/{0}/{1}?year={2}&month={3}&date={4}&flightId={5}",
						code, number, p.LocalDate.Year, p.LocalDate.Month, p.LocalDate.Day, p.Id),
				}),
			});

			var state = new {
				props = new {
					initialState = new {
						flightTracker = new {
							flight = flight == null ? (object)new { } : TrackerFlight(flight, code, now),
							otherDays,
						},
					},
				},
				page = "/flight-tracker/[...flightTracker]",
				query = new { carrierCode = code, flightNumber = number, year, month, date = day, flightId },
			};

			var title = string.Format("{0} {1}", code, number);
			var html = "<!DOCTYPE html>\n<html><head><title>" + Fr24.Html(title) + " Flight Tracker</title></head><body>\n" +
				"<h1>" + Fr24.Html(title) + (flight == null ? " - flight not found" : " " + Fr24.Html(flight.From.City + " to " + flight.To.City)) + "</h1>\n";
			if (flight != null) {
				var total = (int)Math.Round((flight.ActualArrival - flight.ActualDeparture).TotalMinutes);
				var elapsed = flight.Canceled ? 0 : (int)Math.Round(Math.Clamp((now - flight.ActualDeparture).TotalMinutes, 0, total));
				html += "<div class=\"labeled-columns__Section\"><h5 class=\"labeled-columns__Heading\">Flight Time</h5>\n";
				foreach (var (label, minutes) in new[] { ("Total", total), ("Elapsed", elapsed), ("Remaining", total - elapsed) })
					html += "<div class=\"labeled-columns__Column\"><div class=\"labeled-columns__Label\">" + label +
						"</div><div class=\"labeled-columns__Value-sc-1\">" + HoursAndMinutes(minutes) + "</div></div>\n";
				html += "</div>\n";
			}
			html += "<script id=\"__NEXT_DATA__\">__NEXT_DATA__ = " + FlightWebServer.Json(state) + "\n          module={}</script>\n</body></html>\n";
			return html;
		}

		static string HoursAndMinutes(int minutes)
		{
			return minutes >= 60 ? string.Format("{0}h {1}m", minutes / 60, minutes % 60) : minutes + "m";
		}

		static object TrackerFlight(Flight f, string code, DateTime now)
		{
			var phase = f.PhaseAt(now);
			var minutes = (now - f.ActualDeparture).TotalMinutes;
			var left = (f.ActualArrival - now).TotalMinutes;
			var note = phase == Phase.Canceled ? "Canceled" : phase == Phase.Scheduled ? "Scheduled" : phase == Phase.Landed ? "Landed" :
				minutes < 20 ? "Climbing" : left < 25 ? "Descending" : "Cruising";

			var positions = new List<object>();
			int? heading = null, bearing = null;
			if (phase == Phase.Airborne || phase == Phase.Landed) {
				var end = phase == Phase.Landed ? f.ActualArrival : now;
				// The track holds at most 12 points, ten minutes apart and newest first. Every
				// point is computed by PositionAt from the great-circle model rather than taken
				// from position reports, as the "derived" source says.
				for (var t = end; t >= f.ActualDeparture && positions.Count < 12; t = t.AddMinutes(-10)) {
					var p = f.PositionAt(t);
					positions.Add(new {
						lon = p.Lon, lat = p.Lat, speedMph = p.SpeedMph, altitudeFt = p.AltitudeFt, source = "derived",
						date = t.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture),
						course = p.Course, vrateMps = p.VrateMps, vrate = (int)Math.Round(p.VrateMps * 196.85),
					});
					if (heading == null) {
						heading = p.Course;
						bearing = (int)Math.Round(FlightData.Bearing(f.From.Latitude, f.From.Longitude, p.Lat, p.Lon));
					}
				}
			}

			return new {
				flightId = f.Id,
				carrier = new { fs = code, name = f.Airline.Name },
				flightNumber = f.Row.Number,
				status = new { status = StatusName(f, now) },
				flightNote = new { phase = note, final = phase == Phase.Landed || phase == Phase.Canceled },
				departureAirport = new { fs = f.From.Iata, iata = f.From.Iata, name = f.From.Name, city = f.From.City },
				arrivalAirport = new { fs = f.To.Iata, iata = f.To.Iata, name = f.To.Name, city = f.To.City },
				positional = new {
					departureAirportCode = f.From.Iata, arrivalAirportCode = f.To.Iata,
					flexTrack = new { flightId = f.Id, callsign = f.Callsign, heading, bearing, positions },
				},
			};
		}

		static string StatusName(Flight f, DateTime now)
		{
			switch (f.PhaseAt(now)) {
				case Phase.Canceled: return "Cancelled";
				case Phase.Airborne: return "Departed";
				case Phase.Landed: return "Landed";
				default: return f.EstimatesKnown(now) && f.DepartureDelay > 10 ? "Delayed" : "Scheduled";
			}
		}

		/// <summary>
		/// The live status (api-next/flick). Each end has one local time: the actual one when
		/// isActual... is true, otherwise the estimate (the schedule until estimates are out).
		/// </summary>
		public static string FlickJson(Flight f, DateTime now)
		{
			var phase = f.PhaseAt(now);
			var known = f.EstimatesKnown(now);
			var departed = phase == Phase.Airborne || phase == Phase.Landed;
			var landed = phase == Phase.Landed;
			var departure = departed || known ? f.ActualDeparture : f.ScheduledDeparture;
			var arrival = landed || known ? f.ActualArrival : f.ScheduledArrival;
			var total = f.DistanceKm;
			var fraction = departed ? Math.Clamp((now - f.ActualDeparture).TotalMinutes / (f.ActualArrival - f.ActualDeparture).TotalMinutes, 0, 1) : 0;

			return FlightWebServer.Json(new {
				data = new {
					flightId = f.Id,
					carrier = new { fs = f.Airline.Iata, name = f.Airline.Name },
					flightNumber = f.Row.Number,
					statusName = StatusName(f, now),
					airports = new { departure = FlickAirport(f.From), arrival = FlickAirport(f.To) },
					operationalTimes = new {
						local = new {
							departureTimeString = f.From.ToLocal(departure).ToString(LocalFormat, CultureInfo.InvariantCulture),
							arrivalTimeString = f.To.ToLocal(arrival).ToString(LocalFormat, CultureInfo.InvariantCulture),
						},
						isActualDeparture = departed,
						isActualArrival = landed,
					},
					miniTracker = new {
						totalKilometers = (int)Math.Round(total), kilometersFromDeparture = (int)Math.Round(total * fraction),
						totalMiles = (int)Math.Round(total * 0.6214), milesFromDeparture = (int)Math.Round(total * fraction * 0.6214),
					},
				},
			});
		}

		static object FlickAirport(AirportData a)
		{
			return new { fsCode = a.Iata, iata = a.Iata, icao = a.Icao, name = a.Name, city = a.City, countryCode = a.CountryCode, timeZoneRegionName = a.TimezoneName };
		}

		/// <summary>The flight-details page; the app reads only the tail number ("-" when not known).</summary>
		public static string DetailsPage(Flight f)
		{
			var tail = f.Aircraft?.Tail ?? "-";
			return "<!DOCTYPE html>\n<html><head><title>" + f.Airline.Iata + " " + f.Row.Number + " Flight Details</title></head><body>\n" +
				"<div class=\"ticket\"><p class=\"title\">Flight</p><p class=\"subtitle\"></p><h4 class=\"detail\">" + f.Airline.Iata + " " + f.Row.Number + "</h4></div>\n" +
				"<div class=\"ticket\"><p class=\"title\">Equipment</p><p class=\"subtitle\"></p><h4 class=\"detail\">" + Fr24.Html(f.Aircraft?.Model ?? "-") + "</h4></div>\n" +
				"<div class=\"ticket\"><p class=\"title\">Tail Number</p><p class=\"subtitle\"></p><h4 class=\"detail\">" + Fr24.Html(tail) + "</h4></div>\n" +
				"</body></html>\n";
		}

		/// <summary>Terminals and gates; gates are out from three hours before departure.</summary>
		public static string ExtendedDetailsJson(Flight f, DateTime now)
		{
			var known = f.EstimatesKnown(now);
			return FlightWebServer.Json(new {
				departureAirport = new { fs = f.From.Iata, terminal = f.DepartureTerminal, gate = known ? f.DepartureGate : null },
				arrivalAirport = new { fs = f.To.Iata, terminal = f.ArrivalTerminal, gate = known ? f.ArrivalGate : null, baggage = known ? f.Baggage : null },
			});
		}
	}
}
