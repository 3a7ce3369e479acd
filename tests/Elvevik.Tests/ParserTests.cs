/*
 * Tests the app's parsers against hand-written web answers: airport-board flights, live updates,
 * airport pages, flight-number and route search pieces, airport search lines, rating, aircraft and
 * tracker pages, and the cached airline and country lists. Answers builds the board-flight JSON by
 * replacing "@" placeholders in one template, so each test changes only the value it is about and
 * the rest stays valid. Most tests compare tuples of fields, so one assertion reports every
 * mismatched field at once. Tests of the cached lists clear a private static field by reflection
 * before and after reading, so no list carries over between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Elvevik.Utility;
using Xunit;

namespace Elvevik.Tests
{
	/// <summary>
	/// Web answers written as the parsers read them, and the airports and airlines they are read with.
	/// </summary>
	static class Answers
	{
		public const long T = 1500000000;	// 14 Jul 2017 02:40 UTC

		/// <summary>
		/// These are the two ends of the template flight, Newark its origin and Oslo its
		/// destination; where one is passed as the board's airport, its name is expected in place
		/// of the feed's name for that end.
		/// </summary>
		public static readonly Airport Oslo = new Airport("Gardermoen", "Oslo", "Norway", "OSL");
		public static readonly Airport Newark = new Airport("Newark", "Newark", "USA", "EWR");

		/// <summary>
		/// The parsers look the feed's ICAO code up in this list; a board flight whose ICAO is not
		/// in it, such as "ZZZ" below, is dropped.
		/// </summary>
		public static readonly List<Airline> Airlines = new List<Airline>
		{
			new Airline("Norwegian", "NAX", "DY", "dy.png"),
			new Airline("SAS", "SAS", "SK", "sk.png"),
		};

		// One flight of an airport board (EWR to OSL), cut as AirportInfo cuts it: it ends with "}}}}".
		const string BoardFlight = """{"flight":{"identification":{"number":{"default":"@NUM"},"codeshare":["SK4100","XX1"]},"status":{"generic":{"status":{"text":"@STATUS","color":"green"}}},"aircraft":{"model":{"text":"Boeing 737"},"registration":"LN-NOL"},"airline":{"code":{"icao":"@ICAO"}},"airport":{"origin":{"name":"Newark Liberty","code":{"iata":"@FROM"},"position":{"country":{"name":"United States"},"region":{"city":"Newark"}},"timezone":{"offset":-14400,"abbr":"EDT"},"info":{"terminal":"B","gate":"B2","baggage":"3"}},"destination":{"name":"Oslo Lufthavn","code":{"iata":"OSL"},"position":{"country":{"name":"Norway"},"region":{"city":"Oslo"}},"timezone":{"offset":7200,"abbr":"CEST"},"info":{"terminal":"2","gate":"D5","baggage":"7"}}},"time":{"scheduled":{"departure":@DEP,"arrival":@ARR},"real":{"departure":@RDEP,"arrival":@RARR}}}}""";

		/// <summary>
		/// Scheduled arrival is 50 minutes after departure; the real times are 10 minutes and one
		/// hour after it (no real arrival unless landed).
		/// </summary>
		public static string Flight(string number = "DY616", string icao = "NAX", long dep = T, string from = "EWR", bool landed = true)
		{
			// With dep = T, scheduled arrival is T + 3000, real departure T + 600 and real arrival
			// T + 3600; when not landed the status text becomes "estimated" and the real arrival
			// the JSON literal null.
			return BoardFlight.Replace("@NUM", number).Replace("@ICAO", icao).Replace("@FROM", from)
				.Replace("@STATUS", landed ? "landed" : "estimated").Replace("@DEP", dep.ToString())
				.Replace("@ARR", (dep + 3000).ToString()).Replace("@RDEP", (dep + 600).ToString())
				.Replace("@RARR", landed ? (dep + 3600).ToString() : "null");
		}

		/// <summary>
		/// The flight as the app keeps it: read from the arrivals board of Oslo.
		/// </summary>
		public static FlightInfo Info(string number = "DY616", string icao = "NAX", long dep = T, string from = "EWR", bool landed = true)
		{
			// Parsing it as an arrival at Oslo first means the FlightInfo tests start from the
			// same data the board tests check.
			return new FlightInfo(AirportFlight.FromJson(Flight(number, icao, dep, from, landed), true, Oslo, Airlines));
		}

		public static DateTime Utc(long unixSeconds)
		{
			// Expected times are built from Unix seconds as UTC, the form the parsed feed times
			// are compared in.
			return DateTime.UnixEpoch.AddSeconds(unixSeconds);
		}
	}

	public class ParserTests
	{
		// Airport board flight (AirportFlight.FromJson with an airport)

		[Fact]
		public void BoardFlight_TakesAirlineFromListAndCleansTheFeedValues()
		{
			// The default flight has landed, so "landed" reads as "Arrived" and both real times
			// are set; the codeshare "SK4100" is kept as "SK 4100" and "XX1" is dropped, and the
			// feed's "United States" comes back as "USA".
			var flight = AirportFlight.FromJson(Answers.Flight(), true, Answers.Oslo, Answers.Airlines);

			Assert.Equal("Arrived", flight.Status);
			Assert.Equal(ColorHelper.Green, flight.StatusColor);
			Assert.Equal(("DY", "616", "Norwegian", "dy.png"), (flight.Code, flight.FlightNumber, flight.Airline, flight.Logo));
			Assert.Equal(new[] { "SK 4100" }, flight.CodeShares);
			Assert.Equal(("EWR", "Newark", "USA"), (flight.OriginAirportCode, flight.OriginCity, flight.OriginCountry));
			Assert.Equal(("B", "B2", "D5"), (flight.OriginTerminal, flight.OriginGate, flight.DestinationGate));
			Assert.Equal(Answers.Utc(Answers.T + 600), flight.ActualDeparture);
			Assert.Equal(Answers.Utc(Answers.T + 3600), flight.ActualArrival);
			Assert.Null(flight.EstimatedArrival);
			Assert.Equal(("Boeing 737", "LN-NOL"), (flight.AircraftModel, flight.AircraftRegistration));
		}

		[Theory]
		[InlineData(true, "Newark Liberty", "Gardermoen", 3000 + 7200)]
		[InlineData(false, "Newark", "Oslo Lufthavn", -14400)]
		public void BoardFlight_GivenAirportIsTheBoardsEnd_AndItsLocalTimeSortsTheBoard(bool isArrival, string originName, string destinationName, int localSeconds)
		{
			// On the arrival board (Oslo) the destination name comes from the given airport,
			// "Gardermoen", and the origin keeps the feed's name; on the departure board (Newark)
			// it is the other way round.
			var airport = isArrival ? Answers.Oslo : Answers.Newark;

			var flight = AirportFlight.FromJson(Answers.Flight(), isArrival, airport, Answers.Airlines);

			Assert.Equal(isArrival, flight.IsArrival);
			Assert.Equal(("EWR", originName), (flight.OriginAirportCode, flight.OriginAirportName));
			Assert.Equal(("OSL", destinationName), (flight.DestinationAirportCode, flight.DestinationAirportName));
			// The scheduled time of the board's own end, shifted by that end's offset: arrival T +
			// 3000 + 7200 at Oslo, departure T - 14400 at Newark.
			Assert.Equal(Answers.Utc(Answers.T + localSeconds), flight.GetScheduledTime());
		}

		/// <summary>
		/// Each row swaps one fragment of the default flight: the ICAO becomes unknown, the number
		/// null, the destination offset a string, or the status text empty.
		/// </summary>
		[Theory]
		[InlineData("\"icao\":\"NAX\"", "\"icao\":\"ZZZ\"")]				// airline not in the list
		[InlineData("\"default\":\"DY616\"", "\"default\":null")]			// no flight number
		[InlineData("\"offset\":7200", "\"offset\":\"2h\"")]				// offset not a number
		[InlineData("\"text\":\"landed\"", "\"text\":\"\"")]				// no status
		public void BoardFlight_IsDroppedWhenARequiredValueIsMissing(string from, string to)
		{
			// Each of these gives null rather than an exception.
			Assert.Null(AirportFlight.FromJson(Answers.Flight().Replace(from, to), true, Answers.Oslo, Answers.Airlines));
		}

		// FlightInfo and FlightStatusInfo built from a board flight

		[Fact]
		public void FlightInfo_ShiftsEachEndByItsOwnTimezoneOffset()
		{
			// The default flight has landed, so a real arrival time is present.
			var info = Answers.Info();

			// Each end is shifted by its own offset: departure T - 14400 for Newark, scheduled
			// arrival T + 3000 + 7200 and real arrival T + 3600 + 7200 for Oslo.
			Assert.Equal(Answers.Utc(Answers.T - 14400), info.DepartureTime.Scheduled);
			Assert.Equal(Answers.Utc(Answers.T + 3000 + 7200), info.ArrivalTime.Scheduled);
			Assert.Equal(Answers.Utc(Answers.T + 3600 + 7200), info.ArrivalTime.Actual);
			Assert.Equal("Arrived", info.Status.Status);
		}

		[Theory]
		[InlineData("CANCELLED", null, null, null, null, "Canceled", "Contact airline for more information")]
		[InlineData("Landed", null, 0, null, 40, "Arrived", "Arrived 40m late")]
		[InlineData("Landed", null, 0, null, 10, "Arrived", "On time")]
		[InlineData("En route", null, 5, 75, null, "En-route", "Arriving 1h 15m late")]
		[InlineData("En route", null, 20, 5, null, "En-route", "Departed 20m late")]
		[InlineData("Scheduled", 15, null, null, null, "Scheduled", "Departure delayed 15m")]
		public void FlightStatus_IsDerivedFromTheTimesKnown(string status, int? depEstimated, int? depActual, int? arrEstimated, int? arrActual, string expected, string expectedSub)
		{
			// Both ends are scheduled at 10:00 and every other time is given in minutes after it,
			// so each minute count is also that time's delay; a null row value means no such time.
			var at = new DateTime(2017, 7, 14, 10, 0, 0);
			Func<int?, DateTime?> time = m => m == null ? (DateTime?)null : at.AddMinutes(m.Value);

			// Traced by row: "CANCELLED" gives "Canceled" without any times; an arrival 40 minutes
			// late is reported, one 10 minutes late counts as on time; an estimate 75 minutes late
			// reads "1h 15m", but with the arrival estimate only 5 minutes late the 20-minute
			// departure delay is reported; a scheduled flight reports its 15-minute departure
			// estimate.
			var info = FlightStatusInfo.FromStatus(status, new FlightTimeInfo(at, time(depEstimated), time(depActual)),
				new FlightTimeInfo(at, time(arrEstimated), time(arrActual)));

			Assert.Equal((expected, expectedSub), (info.Status, info.SubStatus));
		}

		// Live update (FlightInfo.FromUpdatedJson)

		const string Update = """{"data":{"flightId":42,"statusName":"En route","airports":{"departure":{"fsCode":"EWR"},"arrival":{"fsCode":"OSL"}@DIV},"operationalTimes":{@TIMES},"miniTracker":{"totalKilometers":@TOTAL,"kilometersFromDeparture":@FLOWN}}}""";

		static string UpdateJson(string times = "", string total = "300.7", string flown = "120", string diverted = "")
		{
			// "@DIV" sits inside "airports" after the arrival entry, so a diverted value must
			// begin with a comma; the defaults give no times, a 300.7 km route and 120 km flown.
			return Update.Replace("@TIMES", times).Replace("@TOTAL", total).Replace("@FLOWN", flown).Replace("@DIV", diverted);
		}

		static FlightInfo Tracked()
		{
			// Not landed, so no real arrival is stored before the update; the id "42" matches the
			// update's flightId, which FromUpdatedJson checks.
			var flight = Answers.Info(landed: false);
			flight.FlightId = "42";
			return flight;
		}

		[Theory]
		[InlineData("\"local\":{\"departureTimeString\":\"07/14/2017 10:05:00\"},\"isActualDeparture\":true", "300.7", "120", "En-route", 300, 120, 180)]
		[InlineData("\"local\":{\"arrivalTimeString\":\"07/14/2017 10:05:00\"},\"isActualArrival\":true", "500", "480", "Arrived", 500, 500, 0)]
		public void Update_SetsTheReportedTimeStatusAndDistances(string times, string total, string flown, string status, int kmTotal, int kmFlown, int kmRemaining)
		{
			// Row one reports an actual departure at 10:05: the flight stays en route, 300.7 km is
			// truncated to 300 and 180 remain. Row two reports an actual arrival: the status
			// becomes "Arrived" and flown is set to the total, 500, leaving 0 although the feed
			// says 480.
			var stored = Tracked();

			var flight = FlightInfo.FromUpdatedJson(UpdateJson(times, total, flown), stored, out var error);

			Assert.Null(error);
			// The reported time lands on the end the flag names; scheduled times, code and number
			// carry over from the stored flight.
			var reported = status == "Arrived" ? flight.ArrivalTime.Actual : flight.DepartureTime.Actual;
			Assert.Equal(new DateTime(2017, 7, 14, 10, 5, 0), reported);
			Assert.Equal(stored.DepartureTime.Scheduled, flight.DepartureTime.Scheduled);
			Assert.Equal(status, flight.Status.Status);
			Assert.Equal((kmTotal, kmFlown, kmRemaining), (flight.KmTotal, flight.KmFlown, flight.KmRemaining));
			// Miles are kilometres times 0.6214, truncated: 300 km gives 186; remaining miles come
			// from subtracting the miles, not from converting remaining kilometres.
			Assert.Equal((int)(kmTotal * 0.6214), flight.MilesTotal);
			Assert.Equal(flight.MilesTotal - flight.MilesFlown, flight.MilesRemaining);
			Assert.Equal(("42", "DY", "616"), (flight.FlightId, flight.Code, flight.FlightNumber));
		}

		[Fact]
		public void Update_DivertedAirportChangesTheSubStatusOnly()
		{
			var json = UpdateJson(diverted: ",\"diverted\":{\"fsCode\":\"BGO\",\"name\":\"Flesland\"}");

			var flight = FlightInfo.FromUpdatedJson(json, Tracked(), out _);

			// The diversion is kept apart from the route: the arrival airport stays OSL and only
			// the sub-status names both codes.
			Assert.Equal("BGO", flight.DivertedAirport.Code);
			Assert.Equal("From OSL to BGO", flight.Status.SubStatus);
			Assert.Equal("OSL", flight.ArrivalAirport.Code);
		}

		/// <summary>
		/// A different flight id, departure airport or arrival airport, or a missing status, gives
		/// null with no error; only the last row, whose JSON no longer parses as an object, also
		/// sets the error.
		/// </summary>
		[Theory]
		[InlineData("\"flightId\":42", "\"flightId\":43", false)]
		[InlineData("\"departure\":{\"fsCode\":\"EWR\"}", "\"departure\":{\"fsCode\":\"JFK\"}", false)]
		[InlineData("\"arrival\":{\"fsCode\":\"OSL\"}", "\"arrival\":{\"fsCode\":\"BGO\"}", false)]
		[InlineData("\"statusName\":\"En route\",", "", false)]
		[InlineData("{\"data\"", "[\"data\"", true)]
		public void Update_IsRefusedForAnotherFlightOrWithoutStatus(string from, string to, bool isError)
		{
			var flight = FlightInfo.FromUpdatedJson(UpdateJson().Replace(from, to), Tracked(), out var error);

			Assert.Null(flight);
			Assert.Equal(isError, error != null);
		}

		// Airport page (AirportInfo.FromJson)

		const string AirportPage = """{"schedule":{"timestamp":1500000000},"airport":{"details":{"name":"John F Kennedy","code":{"iata":"JFK"},"position":{"latitude":40.64,"longitude":-73.78,"country":{"code":"US","name":"United States"},"region":{"city":"New York"}},"timezone":{"offset":-14400,"abbr":"-04"},"url":{"homepage":"http:\/\/jfk.example\/#"},"stats":{"arrivals":{"recent":{"delayAvg":12,"onTime":30,"delayed":10,"canceled":0}},"departures":{"recent":{"delayAvg":5,"onTime":8,"delayed":1,"canceled":1}}}},"weather":{"metar":"KJFK 140251Z","dewpoint":{"celsius":18,"fahrenheit":64},"humidity":80,"pressure":{"hg":29.92,"hpa":1012},"sky":{"condition":{"text":"Clear"}},"visibility":{"km":12,"mi":7,"nmi":6},"wind":{"direction":{"degree":270,"text":"West"},"speed":{"kmh":20,"kts":11,"mph":12,"text":"Mod"}},"temp":{"celsius":24,"fahrenheit":75}},"elevation":4,"arrivals":{"item":{},"data":[@A1,@A2,{}]},"departures":{"item":{},"data":[@D1,{}]},"ground":{}}}""";

		[Fact]
		public void AirportPage_ReadsDetailsWeatherStatsAndBothBoards()
		{
			// A1 is the default arrival, A2 the same flight with an unknown airline, D1 flight
			// SK4100; each board's trailing "{}" is an empty entry.
			var json = AirportPage.Replace("@A1", Answers.Flight()).Replace("@A2", Answers.Flight(icao: "ZZZ")).Replace("@D1", Answers.Flight("SK4100", "SAS"));

			// The 250 comes back as ElapsedTime in milliseconds and the 2 as Page.
			var info = AirportInfo.FromJson(json, 250, Answers.Oslo, Answers.Airlines, 2);

			// "United States" is returned as "USA"; the timezone name is the abbreviation plus "
			// GMT", and the URL loses its escaped slashes and its trailing "#".
			Assert.Equal(("JFK", "John F Kennedy", "New York", "USA"), (info.Details.Code, info.Details.Name, info.Details.City, info.Details.Country));
			Assert.Equal(40.64m, info.Details.Latitude);
			Assert.Equal(-73.78m, info.Details.Longitude);
			Assert.Equal(("-04 GMT", "http://jfk.example/"), (info.Details.TimezoneName, info.Details.Url));
			// Local time is the schedule timestamp plus the airport's offset: T - 14400.
			Assert.Equal(Answers.Utc(Answers.T - 14400), info.Details.GetLocalTime());
			// Pressure 29.92 inches is rounded to 30, and wind speed text "Mod" is expanded to
			// "Moderate".
			Assert.Equal(("KJFK 140251Z", 12, 30, "West", "Moderate", 24), (info.Weather.Metar, info.Weather.VisibilityKm, info.Weather.PressureInches, info.Weather.WindDirection, info.Weather.WindSpeed, info.Weather.TempC));
			// The share delayed counts cancellations in the total: arrivals 10 / (30 + 10 + 0) =
			// 0.25, departures 1 / (8 + 1 + 1) = 0.1.
			Assert.Equal((12, 0.25), (info.ArrivalStats.AvgDelayMinutes, info.ArrivalStats.PctFlightsDelayed));
			Assert.Equal((5, 0.1), (info.DepartureStats.AvgDelayMinutes, info.DepartureStats.PctFlightsDelayed));
			// Of three arrival entries only the first survives; the unknown airline and the empty
			// entry are dropped, and IsArrival follows the board the flight was read from.
			Assert.Equal("616", Assert.Single(info.Arrivals).FlightNumber);
			Assert.True(info.Arrivals.Single().IsArrival);
			var departure = Assert.Single(info.Departures);
			Assert.Equal(("SK", "4100", false), (departure.Code, departure.FlightNumber, departure.IsArrival));
			Assert.Equal((2, 250d), (info.Page, info.ElapsedTime.TotalMilliseconds));
		}

		[Fact]
		public void AirportPage_WithoutItsBlocksGivesEmptyPartsNotErrors()
		{
			// A page with none of its blocks still gives an object, with null parts and empty
			// boards.
			var info = AirportInfo.FromJson("{}", 0, Answers.Oslo, Answers.Airlines, 1);

			Assert.Null(info.Details);
			Assert.Null(info.Weather);
			Assert.Null(info.ArrivalStats);
			Assert.Null(info.DepartureStats);
			Assert.Empty(info.Arrivals);
			Assert.Empty(info.Departures);
		}

		// Flight-number search (AirportFlight.FromJson), one piece after "{"identification":"

		const string NumberSearchFlight = """{"number":{"default":"DY616"}},"status":{"generic":{"status":{"text":"landed"}}},"airline":{"name":"Norwegian","code":{"iata":"DY","icao":"NAX"}},"airport":{"origin":{"name":"Newark Liberty","code":{"iata":"EWR"},"position":{"country":{"code":"US","name":"United States"},"region":{"city":"Newark"}}},"destination":{"name":"Oslo Lufthavn","code":{"iata":"OSL"},"position":{"country":{"code":"NO","name":"Norway"},"region":{"city":"Oslo"}}}},"time":{"scheduled":{"departure":1500000000,"arrival":null}}}},""";

		[Fact]
		public void NumberSearch_ReadsRouteAndScheduleOfEachFlight()
		{
			// With no airport passed, names, cities and countries come straight from the feed, so
			// "United States" stays as it is; "landed" is capitalised, and the null scheduled
			// arrival stays null.
			var flight = AirportFlight.FromJson(NumberSearchFlight);

			Assert.Equal(("DY", "616", "Norwegian", "Landed"), (flight.Code, flight.FlightNumber, flight.Airline, flight.Status));
			Assert.Equal(("EWR", "Newark Liberty", "Newark", "United States"), (flight.OriginAirportCode, flight.OriginAirportName, flight.OriginCity, flight.OriginCountry));
			Assert.Equal(("OSL", "Oslo Lufthavn", "Oslo", "Norway"), (flight.DestinationAirportCode, flight.DestinationAirportName, flight.DestinationCity, flight.DestinationCountry));
			Assert.Equal(Answers.Utc(Answers.T), flight.ScheduledDeparture);
			Assert.Null(flight.ScheduledArrival);
		}

		[Fact]
		public void NumberSearch_PieceWithoutAFlightIsDropped()
		{
			// A piece holding only the answer's opening has no flight and gives null.
			Assert.Null(AirportFlight.FromJson("""{"result":{"response":{"data":["""));
		}

		// Route search (AirportFlight.FromJson with origin, destination and airline), one piece after "{"quality":"

		const string RouteFlight = """12.5,"flyFrom":"OSL","flyTo":"EWR","cityFrom":"Oslo","cityTo":"Newark","countryFrom":{"code":"NO","name":"Norway"},"countryTo":{"code":"US","name":"United States"},"dTime":1500000000,"aTime":1500030000,"route":[{"airline":"DY","flight_no":7015,"return":0}]}""";

		[Fact]
		public void RouteSearch_ReadsTheFlightWithNamesFromTheGivenAirports()
		{
			// A null airline accepts any. Airport names come from the given airports, but the
			// destination country is the feed's "United States", not the given "USA"; the numeric
			// flight_no becomes "7015" and aTime gives T + 30000.
			var flight = AirportFlight.FromJson(RouteFlight, Answers.Oslo, Answers.Newark, null);

			Assert.Equal(("DY", "7015"), (flight.Code, flight.FlightNumber));
			Assert.Equal(("OSL", "Gardermoen", "Oslo", "Norway"), (flight.OriginAirportCode, flight.OriginAirportName, flight.OriginCity, flight.OriginCountry));
			Assert.Equal(("EWR", "Newark", "United States"), (flight.DestinationAirportCode, flight.DestinationAirportName, flight.DestinationCountry));
			Assert.Equal(Answers.Utc(Answers.T), flight.ScheduledDeparture);
			Assert.Equal(Answers.Utc(Answers.T + 30000), flight.ScheduledArrival);
		}

		[Theory]
		[InlineData("dy", "OSL", "EWR", true)]		// airline asked in lower case
		[InlineData("SK", "OSL", "EWR", false)]		// another airline
		[InlineData(null, "BGO", "EWR", false)]		// another origin
		[InlineData(null, "OSL", "JFK", false)]		// another destination
		public void RouteSearch_KeepsOnlyTheAskedAirlineAndAirports(string airline, string origin, string destination, bool kept)
		{
			// These airports matter only for their codes, which must equal flyFrom and flyTo; the
			// airline is compared without regard to case.
			var flight = AirportFlight.FromJson(RouteFlight, new Airport("A", "A", "A", origin), new Airport("B", "B", "B", destination), airline);

			Assert.Equal(kept, flight != null);
		}

		// Airport search (Airport.ParseSearchResult), one line of the answer

		[Fact]
		public void AirportSearch_ReadsCodeCityCountryAndName()
		{
			// The line holds a number, code, city, comma, country, " - " and name; the trailing
			// "\r" does not reach the name.
			var airport = Airport.ParseSearchResult("3 OSL OSLO, Norway - Oslo Gardermoen\r");

			Assert.Equal(("OSL", "OSLO", "Norway", "Oslo Gardermoen"), (airport.Code, airport.City, airport.Country, airport.Name));
		}

		[Theory]
		[InlineData("UK England", "UK")]
		[InlineData("ON Canada", "Canada")]
		[InlineData("NY", "USA")]
		[InlineData("UAE", "UAE")]
		public void AirportSearch_NormalisesTheCountry(string country, string expected)
		{
			// No space follows the comma here, unlike the line above, and the country is still
			// read.
			Assert.Equal(expected, Airport.ParseSearchResult($"1 ABC SOMEWHERE,{country} - Field").Country);
		}

		[Fact]
		public void AirportSearch_LineOfAnotherFormIsDropped()
		{
			// An empty line, or one without the comma and " - " separators, gives null.
			Assert.Null(Airport.ParseSearchResult(""));
			Assert.Null(Airport.ParseSearchResult("1 OSL OSLO Norway"));
		}

		// Airport rating page (AirportRating.FromHtml)

		static readonly string[] RatingCategories = { "Getting to the airport", "Check-in", "Security check", "Terminal facilities", "WiFi", "Food and retail services", "Immigration/customs", "Lounge", "Baggage claim" };

		static string RatingPage(string left = null)
		{
			// Each category is a list item whose percentage is 60 plus its index, so the nine read
			// 60 to 68 in order; left names one category to leave out.
			return "<div id=\"rating-overall2\" data-value=\"7\"></div><ul>" +
				string.Concat(RatingCategories.Select((c, i) => c == left ? string.Empty : $"<li> {c} <span class=\"pull-right\">{60 + i}%</span></li>")) + "</ul>";
		}

		[Fact]
		public void Rating_ReadsOverallAndEveryCategory()
		{
			var rating = AirportRating.FromHtml(RatingPage());

			// The overall rating comes from the data-value of its div, the others from the
			// percentages.
			Assert.Equal((7, 60, 61, 62, 63, 64), (rating.OverallRating, rating.GettingTo, rating.CheckIn, rating.SecurityCheck, rating.TerminalFacilities, rating.WiFi));
			Assert.Equal((65, 66, 67, 68), (rating.FoodRetailServices, rating.ImmigrationCustoms, rating.Lounge, rating.BaggageClaim));
		}

		[Fact]
		public void Rating_IsNullWhenACategoryIsMissing()
		{
			// Missing one category makes the whole rating null, not a partial one.
			Assert.Null(AirportRating.FromHtml(RatingPage(left: "Lounge")));
		}

		// Aircraft page (AircraftInfo.FromHtml)

		internal const string AircraftPage = """<h1>Boeing 737-8JP (LN-NOL)</h1><table><tr><td><span class="title">Age</span><span class="value"> 12 years </span></td><td><span class="title">Model</span><span class="value">737-8JP</span></td><td><span class="title">Jet engines </span><span class="value">2</span></td><td><span class="title">Airline name</span><span class="value"><a title="Norwegian">NAX</a></span></td><td><span class="title">Registered</span><span class="value">12-05-98</span></td><td><span class="title">Delivered</span><span class="value">01-02-10</span></td></tr></table><img src="/getImage.php?airlineCode=NAX&amp;aircraftType=B738&amp;v=1">""";

		[Fact]
		public void Aircraft_ReadsHeadingValuesDatesAndImageCodes()
		{
			// LongName is the heading without the tail in brackets, Age is trimmed, the airline
			// comes from the link's title, and dates are day-month-two-digit-year: "12-05-98" is
			// 12 May 1998; no first-flight row leaves MinValue, and the image codes come from the
			// query with "&amp;" decoded.
			var aircraft = AircraftInfo.FromHtml(AircraftPage, "LN-NOL");

			Assert.Equal(("LN-NOL", "Boeing 737-8JP", "12 years", "737-8JP"), (aircraft.RegNumber, aircraft.LongName, aircraft.Age, aircraft.ModelNumber));
			Assert.Equal((2, "Norwegian"), (aircraft.JetEngines, aircraft.Airline));
			Assert.Equal(new DateTime(1998, 5, 12), aircraft.DateRegistered);
			Assert.Equal(new DateTime(2010, 2, 1), aircraft.DateDelivered);
			Assert.Equal(DateTime.MinValue, aircraft.DateFirstFlight);
			Assert.Equal(("NAX", "B738"), (aircraft.ImgAirlineCode, aircraft.ImgAircraftType));
		}

		[Fact]
		public void Aircraft_PageOfAnotherTailGivesAnEmptyAircraft()
		{
			// The heading names LN-NOL, so asking for another tail gives an aircraft with nothing
			// read, not null.
			var aircraft = AircraftInfo.FromHtml(AircraftPage, "LN-XYZ");

			Assert.Null(aircraft.RegNumber);
			Assert.Null(aircraft.LongName);
		}

		// Flight tracker page (AircraftTravelParms.FromJson)

		const string TrackerPage = "__NEXT_DATA__ = {\"props\":{\"initialState\":{\"flightTracker\":{\"flight\":{\"flightNote\":{\"phase\":\"Landed\"},\"positional\":{\"flexTrack\":{\"callsign\":\"NAX616\",\"bearing\":\"90\",\"heading\":\"88\"}}}}}}}\nmodule={};\n" +
			"{\"positions\":[{\"lon\":10.5,\"lat\":60.1,\"speedMph\":500,\"altitudeFt\":35000,\"date\":\"2017-07-14T10:00:00Z\",\"course\":88,\"vrateMps\":-3,\"x\":0}]}" +
			"<h2>Flight Time</h2><div class=\"labeled-columns__Value a\">1h 30m</div><div class=\"labeled-columns__Value b\">1h 10m</div><div class=\"labeled-columns__Value c\">20m</div>";

		[Theory]
		[InlineData(false, "Landing", 800, 10668, 70, 20)]
		[InlineData(true, "Landed", 0, 0, 90, 0)]
		public void Tracker_ReadsPositionAndTimes_AndLandingClearsMotion(bool hasLanded, string phase, double kph, double metres, int elapsed, int remaining)
		{
			// The page joins a script-assigned JSON state, a positions list and HTML time columns.
			// Not landed: the feed's "Landed" phase is reported as "Landing", 500 mph gives 800
			// km/h, 35000 ft gives 10668 m, elapsed 1h 10m is 70. Landed: speed and altitude are
			// 0, elapsed is the 90-minute total, remaining 0.
			var parms = AircraftTravelParms.FromJson(TrackerPage, hasLanded);

			Assert.Equal((phase, "NAX616", "10.5", "60.1", 88, -3), (parms.Phase, parms.CallSign, parms.Longitude, parms.Latitude, parms.Course, parms.VrateMps));
			Assert.Equal(kph, parms.SpeedKph, 6);
			// Speed and altitude are converted doubles, so they are compared to six decimal
			// places.
			Assert.Equal(metres, parms.AltitudeMeters, 6);
			Assert.Equal((90, elapsed, remaining), (parms.TotalFlightTimeMins, parms.ElapsedFlightTimeMins, parms.RemainingFlightTimeMins));
		}

		// Cached lists (Airline.GetAll, Country.GetAll), read from the files folder: no download

		static IEnumerable<T> ReadCachedList<T>(string file, string content, Func<string, IEnumerable<T>> getAll)
		{
			// A new folder per call keeps runs from sharing list files.
			var folder = Path.Combine(Path.GetTempPath(), "elvevik-list-" + Guid.NewGuid().ToString("N"));
			// The field name is picked by type, so this helper works only for Airline and Country.
			var cache = typeof(T).GetField(typeof(T) == typeof(Airline) ? "_airlines" : "_countries", BindingFlags.NonPublic | BindingFlags.Static);
			Directory.CreateDirectory(folder);
			try
			{
				File.WriteAllText(Path.Combine(folder, file), content);
				// Clearing the field first makes GetAll read the file instead of returning a list
				// loaded earlier.
				cache.SetValue(null, null);
				// ToList reads everything before the finally block deletes the folder; a lazy
				// sequence would be read after the file is gone.
				return getAll(folder).ToList();
			}
			finally
			{
				// Cleared again so later tests do not see this test's list.
				cache.SetValue(null, null);
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void AirlineList_ReadsFourFieldLines_AndCodeFallsBackToIcao()
		{
			// Fields are backslash-separated: name, ICAO, IATA, logo. The second line's IATA is
			// empty, so its code falls back to the ICAO "WIF"; the two-field line is skipped.
			var airlines = ReadCachedList("alist.dat", "Norwegian\\NAX\\DY\\dy.png\r\nWideroe\\WIF\\\\wf.png\r\nbroken\\line\r\n", Airline.GetAll);

			Assert.Equal(new[] { "DY", "WIF" }, airlines.Select(p => p.Code));
			Assert.Equal(("Norwegian", "NORWEGIAN", "dy.png"), (airlines.First().Name, airlines.First().NameUpcased, airlines.First().Logo));
		}

		[Fact]
		public void CountryList_ReadsNameAndCountLines_AndSkipsOthers()
		{
			// The second line's count is not a number and the third has one field, so only the
			// first is read.
			var countries = ReadCachedList("clist.dat", "Norway\\52\r\nSweden\\many\r\nbroken\r\n", Country.GetAll);

			var country = Assert.Single(countries);
			Assert.Equal(("Norway", 52), (country.Name, country.AirportCount));
		}
	}
}
