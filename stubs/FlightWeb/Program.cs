// The replacement for the flight-data web services (a stand-in, written from the app's requests
// and parsers). The phone fetches every app address https://HOST/PATH?QUERY from
// $ELVEVIK_WEB/HOST/PATH?QUERY, so each route here starts with the host it stands in for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace FlightWeb
{
	public static class FlightWebServer
	{
		/// <summary>The hosts that serve the app's own data files, logos and airport pictures.</summary>
		static readonly HashSet<string> DataHosts = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
			"www.flightdata-host.example", "www.flightdata.example", "flightdata.example", "www.airdata.example",
		};

		const string ImageHost = "http://www.flightdata.example/elvevik/images/";

		static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		/// <summary>Compact JSON, members in the order written, non-ASCII text left as it is.</summary>
		internal static string Json(object value) { return JsonSerializer.Serialize(value, JsonOptions); }

		/// <summary>The server bound to url (e.g. "http://127.0.0.1:5123"), not yet started.</summary>
		public static WebApplication Create(string url)
		{
			return Create(url, null);
		}

		/// <summary>The same, on a clock of the caller's (UTC) instead of the system's.</summary>
		public static WebApplication Create(string url, Func<DateTime> utcNow)
		{
			var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
			builder.WebHost.UseUrls(url);
			builder.Logging.SetMinimumLevel(LogLevel.Warning);
			var app = builder.Build();

			var data = FlightData.Load(Path.Combine(AppContext.BaseDirectory, "data"));
			var clock = utcNow ?? (() => DateTime.UtcNow);
			const string Html = "text/html; charset=utf-8", JsonType = "application/json; charset=utf-8", Text = "text/plain; charset=utf-8";

			// Something to probe for readiness (./start waits for an answer); the app never asks for it.
			app.MapGet("/", () => Results.Text("Elvevik flight-data stand-in\n", Text));

			// The app's data files, logos and airport pictures.
			app.MapGet("/{host}/elvevik/{folder}/{file}", (string host, string folder, string file) => {
				if (!DataHosts.Contains(host)) return Results.NotFound();
				switch (folder) {
					case "data": return Answer(OtherSites.DataFile(data, file), Text);
					case "logos": return Picture(OtherSites.Logo(data, file));
					case "images": return Picture(OtherSites.AirportImage(data, file));
				}
				return Results.NotFound();
			});

			// The flight-radar site.
			app.MapGet("/api.flightradar24.com/common/v1/airport.json", (HttpRequest r) => {
				var airport = data.FindAirport(r.Query["code"]);
				if (airport == null) return Results.NotFound();
				var now = clock();
				var timestamp = long.TryParse(r.Query["plugin-setting[schedule][timestamp]"], out var t) ? t : FlightData.Unix(now);
				return Results.Text(Fr24.AirportJson(data, airport, Int(r, "page") ?? 1, Math.Max(1, Int(r, "limit") ?? 100), timestamp, now), JsonType);
			});
			app.MapGet("/api.flightradar24.com/common/v1/flight/list.json", (HttpRequest r) =>
				Results.Text(Fr24.FlightListJson(data, r.Query["query"], clock()), JsonType));
			app.MapGet("/www.flightradar24.com/data/airports/{code}", (string code) => {
				var airport = data.FindAirport(code);
				return airport == null ? Results.NotFound() : Results.Text(Fr24.AirportPage(airport, ImageHost + airport.Iata + ".png"), Html);
			});
			app.MapGet("/www.flightradar24.com/data/airports/{code}/reviews", (string code) => {
				var airport = data.FindAirport(code);
				return airport == null ? Results.NotFound() : Results.Text(Fr24.ReviewsPage(data, airport), Html);
			});

			// The airport search and the route search.
			app.MapGet("/www.flightview.com/lib/TypeAhead", (HttpRequest r) =>
				Results.Text(OtherSites.TypeAhead(data, r.Query["sofar"], Math.Max(1, Int(r, "max") ?? 20)), Text));
			app.MapGet("/api.skypicker.com/flights", (HttpRequest r) =>
				Results.Text(OtherSites.RouteSearch(data, r.Query["flyFrom"], r.Query["to"], r.Query["dateFrom"], r.Query["dateTo"], clock()), JsonType));

			// The flight-status site.
			app.MapGet("/www.flightstats.com/v2/flight-tracker/{code}/{number}", (string code, string number, HttpRequest r) =>
				Results.Text(FlightStats.TrackerPage(data, code, number, Int(r, "year"), Int(r, "month"), Int(r, "date"), Long(r, "flightId"), clock()), Html));
			app.MapGet("/www.flightstats.com/v2/api-next/flick/{flightId}", (string flightId, HttpRequest r) => {
				var now = clock();
				var flight = long.TryParse(flightId, out var id) ? data.FindFlight(id, now) : null;
				return flight == null || !data.IsSiteCode(flight.Airline, r.Query["airline"]) ? Results.NotFound() : Results.Text(FlightStats.FlickJson(flight, now), JsonType);
			});
			app.MapGet("/www.flightstats.com/v2/flight-details/{code}/{number}", (string code, string number, HttpRequest r) => {
				var id = Long(r, "flightId");
				var flight = id == null ? null : data.FindFlight(id.Value, clock());
				return flight == null ? Results.NotFound() : Results.Text(FlightStats.DetailsPage(flight), Html);
			});
			app.MapGet("/www.flightstats.com/v2/api/extendedDetails/{code}/{number}/{year}/{month}/{day}/{flightId}",
				(string code, string number, string flightId) => {
					var now = clock();
					var flight = long.TryParse(flightId, out var id) ? data.FindFlight(id, now) : null;
					return flight == null || !data.IsSiteCode(flight.Airline, code) ? Results.NotFound() : Results.Text(FlightStats.ExtendedDetailsJson(flight, now), JsonType);
				});

			// The aircraft site.
			app.MapGet("/planefinder.net/data/aircraft/{tail}", (string tail) => {
				var aircraft = data.FindAircraft(tail);
				return aircraft == null ? Results.NotFound() : Results.Text(OtherSites.AircraftPage(data, aircraft, clock()), Html);
			});
			app.MapGet("/planefinder.net/flightstat/v1/getImage.php", (HttpRequest r) =>
				Picture(OtherSites.AircraftImage(data, r.Query["airlineCode"], r.Query["aircraftType"])));

			app.MapFallback(() => Results.NotFound());
			return app;
		}

		static IResult Answer(string text, string contentType)
		{
			return text == null ? Results.NotFound() : Results.Text(text, contentType);
		}

		static IResult Picture(byte[] png)
		{
			return png == null ? Results.NotFound() : Results.Bytes(png, "image/png");
		}

		static int? Int(HttpRequest r, string name)
		{
			return int.TryParse(r.Query[name], NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : (int?)null;
		}

		static long? Long(HttpRequest r, string name)
		{
			return long.TryParse(r.Query[name], NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : (long?)null;
		}
	}

	public static class Program
	{
		/// <summary>
		/// Serves on the address given by --urls, or else ELVEVIK_WEB_URL, or else
		/// http://127.0.0.1:5080, until the process is stopped.
		/// </summary>
		public static void Main(string[] args)
		{
			string url = null;
			for (int i = 0; i < args.Length; i++) {
				if (args[i] == "--urls" && i + 1 < args.Length)
					url = args[++i];
				else if (args[i].StartsWith("--urls="))
					url = args[i].Substring("--urls=".Length);
			}
			if (string.IsNullOrEmpty(url))
				url = Environment.GetEnvironmentVariable("ELVEVIK_WEB_URL");
			if (string.IsNullOrEmpty(url))
				url = "http://127.0.0.1:5080";
			FlightWebServer.Create(url).Run();
		}
	}
}
