using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.App;
using Device;
using Xunit;

namespace Elvevik.Tests
{
	/// <summary>
	/// ElvevikService as the app creates it, on a started phone: the calls that no screen makes
	/// (job 12) and the rules the jobs rest on, as the server's answers exercise them. Its
	/// completed events come back on the phone's loop, so each call runs the loop until it answers.
	/// </summary>
	public class ServiceTests
	{
		static readonly Airport Oslo = new Airport("Oslo Gardermoen Airport", "Oslo", "OSL");
		static readonly Airport Copenhagen = new Airport("Copenhagen Kastrup Airport", "Copenhagen", "CPH");

		/// <summary>
		/// Starts one call and runs the phone's loop until its completed event has come.
		/// </summary>
		static ElvevikServiceResponse<T> Call<T>(Phone phone, Action<EventHandler<ElvevikServiceResponse<T>>> subscribe, Action start)
		{
			ElvevikServiceResponse<T> response = null;
			subscribe((sender, e) => response = e);
			start();
			for (var waited = 0; response == null && waited < 15000; waited += 50)
				phone.Do("wait 50");
			Assert.NotNull(response);
			return response;
		}

		static T Result<T>(ElvevikServiceResponse<T> response)
		{
			Assert.True(response.Success, response.Error);
			return response.Result;
		}

		[Fact]
		public void RouteSearchAndAircraftDetailsWorkThroughTheService()
		{
			var phone = TestWeb.Phone();
			var filesDir = Host.FilesDir;
			IElvevikService svc = new ElvevikService(filesDir);
			var today = TestWeb.Noon.Date;

			// Oslo to Copenhagen: Nordlys N7 501 and Skagerrak K5 252 each day.
			Func<DateTime, string, List<AirportFlight>> route = (start, airline) => Result(Call<List<AirportFlight>>(phone,
				h => svc.FindFlightsByLocationAndDateCompleted += h,
				() => svc.FindFlightsByLocationAndDate(Oslo, Copenhagen, start, start.AddDays(1), airline)));

			var all = route(today.AddDays(-1), null);
			Assert.Contains(all, f => f.Code == "N7" && f.FlightNumber == "501");
			Assert.Contains(all, f => f.Code == "K5" && f.FlightNumber == "252");
			Assert.All(all, f =>
			{
				Assert.Equal("OSL", f.OriginAirportCode);
				Assert.Equal("CPH", f.DestinationAirportCode);
				Assert.InRange(f.ScheduledDeparture.Value.Date, today.AddDays(-1), today);
			});

			// A device whose dates are written with dots sends the same dates.
			var dotted = (CultureInfo)CultureInfo.InvariantCulture.Clone();
			dotted.DateTimeFormat.DateSeparator = ".";
			CultureInfo.DefaultThreadCurrentCulture = dotted;
			try
			{
				Assert.Equal(all.Count, route(today.AddDays(-1), null).Count);
			}
			finally
			{
				CultureInfo.DefaultThreadCurrentCulture = null;
			}

			var skagerrak = route(today, "k5");
			Assert.NotEmpty(skagerrak);
			Assert.All(skagerrak, f =>
			{
				Assert.Equal("K5 252", f.Code + " " + f.FlightNumber);
				Assert.InRange(f.ScheduledDeparture.Value.Date, today, today.AddDays(1));
			});

			// Aircraft details by tail number, kept in the files folder as ai_{TAIL}.dat.
			Func<string, AircraftInfo> aircraft = tail => Result(Call<AircraftInfo>(phone,
				h => svc.GetAircraftInfoCompleted += h, () => svc.GetAircraftInfo(tail)));

			var nla = aircraft("ln-nla");
			Assert.Equal("LN-NLA", nla.RegNumber);
			Assert.Equal("Boeing 737-86N", nla.LongName);
			Assert.Equal(2, nla.JetEngines);
			Assert.Equal("NLW", nla.ImgAirlineCode);
			Assert.Equal("B738", nla.ImgAircraftType);
			Assert.True(File.Exists(Path.Combine(filesDir, "ai_LN-NLA.dat")));

			// A cached file answers instead of the server.
			File.Copy(Path.Combine(filesDir, "ai_LN-NLA.dat"), Path.Combine(filesDir, "ai_LN-NLD.dat"));
			Assert.Equal("Boeing 737-86N", aircraft("LN-NLD").LongName);
		}

		[Fact]
		public void AirportBoardPagesFollowOnFromPageOne()
		{
			var phone = TestWeb.Phone();
			var svc = new ElvevikService(Host.FilesDir);
			Func<int, AirportInfo> page = n => Result(Call<AirportInfo>(phone,
				h => svc.GetAirportInfoCompleted += h, () => svc.GetAirportInfo(Oslo, n)));

			var first = page(1);
			var later = page(2);
			var earlier = page(-1);
			Assert.Equal(new[] { 1, 2, -1 }, new[] { first.Page, later.Page, earlier.Page });

			foreach (var board in new Func<AirportInfo, IEnumerable<AirportFlight>>[] { p => p.Departures, p => p.Arrivals })
			{
				var times = board(first).Select(f => f.GetScheduledTime()).ToList();
				Assert.NotEmpty(times);
				Assert.All(board(later), f => Assert.True(f.GetScheduledTime() > times.Max()));
				Assert.NotEmpty(board(earlier));
				Assert.All(board(earlier), f => Assert.True(f.GetScheduledTime() < times.Min()));
			}
		}

		[Fact]
		public void FoundAirportsAreSortedByCode()
		{
			var phone = TestWeb.Phone();
			var svc = new ElvevikService(Host.FilesDir);

			// "st" is no airport's code; the server lists its matches by name.
			var found = Result(Call<List<Airport>>(phone, h => svc.FindAirportsCompleted += h, () => svc.FindAirports(" st ")));
			Assert.Equal(new[] { "AGP", "AMS", "ARN", "CPH", "EVE", "MAN", "MUC", "SVG" }, found.Select(p => p.Code));
			Assert.Equal("Stockholm", found[2].City);
			Assert.Equal("Sweden", found[2].Country);
		}

		[Fact]
		public void FoundAirlinesPutTheCodeFirstThenNamesStartingThenNamesContaining()
		{
			var phone = TestWeb.Phone();
			var svc = new ElvevikService(Host.FilesDir);
			Func<string, IEnumerable<string>> find = text => Result(Call<List<Airline>>(phone,
				h => svc.FindAirlinesCompleted += h, () => svc.FindAirlines(text))).Select(p => p.Name);

			// A two-letter text is tried as a code; no name holds "K5".
			Assert.Equal(new[] { "Skagerrak Air" }, find("k5"));
			Assert.Equal(new[] { "Rheinflug", "Albion Regional", "Baltic Tern", "Costa Sol Express", "Fjordfly", "Nordlys Airways", "Skagerrak Air" },
				find(" r "));
		}

		[Fact]
		public void FlightStatusUsesTheSiteFormOfListedAirlineCodes()
		{
			var phone = TestWeb.Phone();
			var svc = new ElvevikService(Host.FilesDir);
			var tomorrow = TestWeb.Noon.Date.AddDays(1);

			// FJ is on the asterisk list (FJ*), K5 on the replace list (SKG); the flight-status
			// site knows their flights only by those forms.
			foreach (var (code, number) in new[] { ("FJ", 841), ("K5", 271) })
			{
				var found = Result(Call<List<AirportFlight>>(phone, h => svc.FindFlightsByNumberCompleted += h,
					() => svc.FindFlightsByNumber(code, number)));
				var flight = new FlightInfo(found.Single(f => f.ScheduledDeparture.Value.Date == tomorrow));

				var updated = Result(Call<FlightInfo>(phone, h => svc.GetFlightUpdatedInfoCompleted += h,
					() => svc.GetFlightUpdatedInfo(flight)));
				Assert.NotNull(flight.FlightId);
				Assert.Equal(flight.FlightId, updated.FlightId);
				Assert.Equal(code, updated.Code);
				Assert.Equal(number.ToString(), updated.FlightNumber);
			}
		}

		[Fact]
		public void CachedFilesAnswerInsteadOfTheServer()
		{
			var phone = TestWeb.Phone();
			var dir = Host.FilesDir;
			var svc = new ElvevikService(dir);
			Action<string, string> copy = (from, to) => File.Copy(Path.Combine(dir, from), Path.Combine(dir, to));

			// An airport list by country name: alist_{country}.dat.
			Func<string, List<string>> airports = country => Result(Call<List<Airport>>(phone,
				h => svc.GetAirportsCompleted += h, () => svc.GetAirports(country))).Select(p => p.Code).ToList();
			var norway = airports("Norway");
			Assert.Contains("OSL", norway);
			copy("alist_Norway.dat", "alist_Sweden.dat");
			Assert.Equal(norway, airports("Sweden"));

			// A rating page by upper-cased code: rating_{CODE}.dat (Manchester rates far below Oslo).
			Func<string, AirportRating> rating = code => Result(Call<AirportRating>(phone,
				h => svc.GetAirportRatingCompleted += h, () => svc.GetAirportRating(code)));
			var oslo = rating("osl");
			Assert.True(File.Exists(Path.Combine(dir, "rating_OSL.dat")));
			copy("rating_OSL.dat", "rating_MAN.dat");
			Assert.Equal(oslo.OverallRating, rating("man").OverallRating);

			// A logo by the upper-cased last part of its address: logo_{NAME}.
			Func<string, byte[]> logo = name => Result(Call<byte[]>(phone,
				h => svc.GetAirlineLogoCompleted += h, () => svc.GetAirlineLogo("http://www.airdata.example/elvevik/logos/" + name)));
			var nordlys = logo("NLW.png");
			Assert.NotEmpty(nordlys);
			Assert.NotEqual(nordlys, logo("FJF.png"));
			copy("logo_NLW.PNG", "logo_BTN.PNG");
			Assert.Equal(nordlys, logo("BTN.png"));
		}
	}
}
