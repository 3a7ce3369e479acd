/*
 * End-to-end tests that start a Phone against the test web server and drive it with text commands
 * (tap, item, type, menu, nav, swipe, back, wait). They assert on the screen text each command
 * returns. List rows appear as "[n] text", so Row and RowCount turn that text into row numbers and
 * counts, and WaitFor waits for a text to appear or, with gone, to disappear. The tests also reach
 * state shared across the process: ElvevikApp.Database and Android.App.Host.FilesDir of the last
 * started phone, plus private statics (the country cache and the last refresh time) that are reset
 * by reflection so one test's leftovers do not change another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Device;
using Xunit;

namespace Elvevik.Tests
{
	/// <summary>
	/// The jobs of shared/JOBS.md, driven as a user drives them, through the phone's commands,
	/// against the replacement web server.
	/// </summary>
	public class JobTests
	{
		/// <summary>
		/// Names and codes must match the screen rows asserted below, which read "name | city,
		/// country | code".
		/// </summary>
		static readonly Airport Oslo = new Airport("Oslo Gardermoen Airport", "Oslo", "Norway", "OSL");
		static readonly Airport Bergen = new Airport("Bergen Flesland Airport", "Bergen", "Norway", "BGO");
		static readonly Airport Malaga = new Airport("Malaga Costa del Sol Airport", "Malaga", "Spain", "AGP");

		/// <summary>
		/// A started phone whose My Airports holds the given airports.
		/// </summary>
		static Phone WithAirports(params Airport[] airports)
		{
			// A fresh data folder. The database is written into its files folder before the phone
			// starts, so the app finds these airports at launch.
			var dataDir = TestPhone.NewDataDir();
			var filename = Path.Combine(dataDir, "files", "Elvevik.db");
			Directory.CreateDirectory(Path.GetDirectoryName(filename));
			Database.Create(filename);
			var db = Database.Open(filename);
			foreach (var airport in airports)
				db.AddAirport(airport);
			return TestWeb.Phone(dataDir);
		}

		/// <summary>
		/// The number of the first row of a list on the screen that holds the text.
		/// </summary>
		static int Row(string screen, string text)
		{
			// Matches "[n] " and then any characters on the same line before the text. For "[4]
			// 10:35 | N7 621" and the text N7 621 it returns 4. Only the first match counts.
			var match = Regex.Match(screen, @"\[(\d+)\] [^\n]*" + Regex.Escape(text));
			Assert.True(match.Success, $"No row with {text} in:\n{screen}");
			return int.Parse(match.Groups[1].Value);
		}

		/// <summary>
		/// The flights of that number, as the app's service finds them.
		/// </summary>
		static List<AirportFlight> FlightsByNumber(Phone phone, string airlineCode, int flightNumber)
		{
			List<AirportFlight> found = null;
			// A separate service on the phone's files folder, outside the screens, whose result
			// arrives through the Completed event.
			IElvevikService svc = new ElvevikService(Android.App.Host.FilesDir);
			svc.FindFlightsByNumberCompleted += (s, e) => found = e.Result;
			svc.FindFlightsByNumber(airlineCode, flightNumber);
			// Lets the phone run 50 ms at a time for up to 10000 ms (200 steps). If no result
			// arrives, null is returned.
			for (var waited = 0; found == null && waited < 10000; waited += 50)
				phone.Do("wait 50");
			return found;
		}

		/// <summary>
		/// The time of the service's last refresh of flights, which holds back another within two
		/// minutes; a new start of the app has none.
		/// </summary>
		static readonly FieldInfo LastRefresh = typeof(ElvevikService).GetField("LastGetFlightInfosRequest", BindingFlags.NonPublic | BindingFlags.Static);

		static int RowCount(string screen)
		{
			// Counts only lines that begin, after indentation, with "[n]". A bracket later in a
			// line, such as the checkbox "[x]", adds nothing.
			return Regex.Matches(screen, @"^\s+\[\d+\]", RegexOptions.Multiline).Count;
		}

		[Fact]
		public void MyAirportsListsTheSavedAirportsAndDeletesTheSelected()
		{
			var phone = WithAirports(Oslo, Bergen);
			var screen = phone.Do("tap btnArrivalsDepartures");
			Assert.Contains("[0] Oslo Gardermoen Airport | Oslo, Norway | OSL", screen);
			Assert.Contains("[1] Bergen Flesland Airport | Bergen, Norway | BGO", screen);
			Assert.Contains("arrivalsLabelOneAirport", screen);

			screen = phone.Do("tap arrivalsFabAdd");
			Assert.Contains("arrivalsFabAddEnterCode", screen);
			Assert.Contains("arrivalsFabAddSearchCode", screen);
			Assert.DoesNotContain("arrivalsFabAddEnterCode", phone.Do("back"));

			// In delete mode, ticking row 1 shows Bergen marked [x]. Going back leaves delete mode
			// without deleting anything.
			screen = phone.Do("menu menu_delete", "item arrivalsListViewAirport 1");
			Assert.Contains("== Delete ==", screen);
			Assert.Contains("[1] [x] | Bergen", screen);
			Assert.Contains("== Arrivals & Departures ==", phone.Do("back"));

			// Selecting all and deleting empties the list and the database, and the no-airports
			// label takes the list's place.
			screen = phone.Do("menu menu_delete", "tap arrivalsCheckBoxAll", "tap arrivalsFabDeleteAirport");
			Assert.Equal(0, RowCount(screen));
			Assert.Contains("arrivalsLabelNoAirports", screen);
			Assert.Empty(ElvevikApp.Database.GetAirports());
		}

		[Fact]
		public void SelectCountryDownloadsTheListOnceAndFiltersIt()
		{
			// Clears the cached country list, whatever earlier tests loaded, so this phone
			// downloads it again and writes clist.dat.
			typeof(Country).GetField("_countries", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			var phone = TestWeb.Phone();
			phone.Do("tap btnArrivalsDepartures", "tap arrivalsFabAdd", "tap arrivalsFabAddSearchCode");
			// Waits until the downloaded list reaches row 8.
			var screen = phone.WaitFor("[8] United Kingdom");
			Assert.True(File.Exists(Path.Combine(Android.App.Host.FilesDir, "clist.dat")));

			// The filter keeps only Norway. Opening it shows the name in capitals on the next
			// screen.
			screen = phone.Do("type ctrlSearch nor");
			Assert.Equal(1, RowCount(screen));
			Assert.Contains("[0] Norway", screen);
			Assert.Contains("NORWAY", phone.Do("item listViewCountries 0"));
		}

		[Fact]
		public void SelectAirportInACountryReturnsTheAirportToMyAirports()
		{
			var phone = TestWeb.Phone();
			phone.Do("tap btnArrivalsDepartures", "tap arrivalsFabAdd", "tap arrivalsFabAddSearchCode");
			phone.WaitFor("[5] Norway");
			// Row 5 of the downloaded list is Norway. Its airports are downloaded and cached in
			// alist_Norway.dat.
			phone.Do("item listViewCountries 5");
			phone.WaitFor("[7] Trondheim");
			Assert.True(File.Exists(Path.Combine(Android.App.Host.FilesDir, "alist_Norway.dat")));

			var screen = phone.Do("type ctrlSearch bergen");
			Assert.Equal(1, RowCount(screen));
			// Picking the single match returns to My Airports, which now holds only BGO.
			screen = phone.Do("item listViewAirports 0");
			Assert.Contains("[0] Bergen Flesland Airport | Bergen, Norway | BGO", screen);
			Assert.Equal("BGO", ElvevikApp.Database.GetAirports().Single().Code);
		}

		[Fact]
		public void SelectAirportByCodeSearchesFromThreeCharacters()
		{
			var phone = TestWeb.Phone();
			phone.Do("tap btnArrivalsDepartures", "tap arrivalsFabAdd", "tap arrivalsFabAddEnterCode", "type ctrlSearch bg");
			// Two letters start no search, even after 500 ms.
			Assert.Equal(0, RowCount(phone.Do("wait 500")));

			phone.Do("type ctrlSearch bgo");
			var screen = phone.WaitFor("[0] Bergen Flesland Airport");
			Assert.Contains("[0] Bergen Flesland Airport | Bergen, Norway | BGO", screen);
			Assert.Contains("[0] Bergen Flesland Airport | Bergen, Norway | BGO", phone.Do("item listViewAirports 0"));
		}

		[Fact]
		public void AirportInformationShowsBoardsPagesSearchAndTheMap()
		{
			var phone = WithAirports(Oslo);
			phone.Do("tap btnArrivalsDepartures", "item arrivalsListViewAirport 0");
			// The board has loaded once the "Get later flights" row shows.
			var screen = phone.WaitFor("Get later flights");
			Assert.Contains("== OSL - Oslo Gardermoen Airport ==", screen);
			// the page's last flight, the one ending its list, is shown too
			Assert.Matches(@"\| Amsterdam \(AMS\) \| N7 542 Nordlys Airways\n\s+\[\d+\] Get later flights", screen);
			var count = RowCount(screen);
			// Each tab title carries the count of its board.
			Assert.Matches("navarrivaltab=\"Arrivals \\(\\d+\\)\" navdeparturetab=\"Departures \\(\\d+\\)\"", screen);

			// Tapping the first row adds rows, among them landed flights.
			phone.Do("item listViewAirportArrivals 0");
			screen = phone.WaitFor("Landed");
			Assert.True(RowCount(screen) > count);
			count = RowCount(screen);
			// This taps the last row, "Get later flights". After it loads, the row count stays the
			// same and the list still ends with that row.
			phone.Do($"item listViewAirportArrivals {count - 1}");
			screen = phone.WaitFor("Getting information...", gone: true);
			Assert.Equal(count, RowCount(screen));
			Assert.EndsWith("Get later flights", Regex.Matches(screen, @"\[\d+\] [^\n]*").Last().Value);

			// Every flight row (an index followed by a digit) left by the search holds N7 102.
			screen = phone.Do("menu search", "type searchControl N7 102");
			Assert.All(Regex.Matches(screen, @"\[\d+\] \d[^\n]*").Select(p => p.Value), row => Assert.Contains("N7 102", row));

			// a second request while one runs is refused, spoken in the app's own language
			screen = phone.Do("back", "menu refresh", "menu refresh");
			Assert.Contains("says: Hang on - I'm busy!", screen);
			Assert.DoesNotContain("TTS locale", screen);
			phone.WaitFor("Getting information...", gone: true);

			// The map tab loads the airport picture and the labels for getting there, weather and
			// statistics.
			phone.Do("nav bottomNavigationBarAirport navmap");
			screen = phone.WaitFor("<picture");
			Assert.Contains("lblGettingTo TextView \"", screen);
			Assert.Contains("lblTemp TextView \"", screen);
			Assert.Contains("OnTimeArrivals TextView \"", screen);
		}

		[Fact]
		public void FlightDetailsShowsTheLiveFlightAndOpensItsAirports()
		{
			var phone = WithAirports(Malaga);
			phone.Do("tap btnArrivalsDepartures", "item arrivalsListViewAirport 0");
			var screen = phone.WaitFor("Get later flights");
			phone.Do($"item listViewAirportArrivals {Row(screen, "N7 621")}");
			// The details of a flight in the air: the status is En-route and the departure time is
			// marked actual.
			screen = phone.WaitFor("Updated just now");
			Assert.Contains("== N7 621 - Nordlys Airways ==", screen);
			Assert.Contains("lblFlightStatus TextView \"En-route\"", screen);
			Assert.Contains("lblDepartureTimeType TextView \"ACTUAL\"", screen);
			Assert.Contains("menu: action_add_to_my_flights", screen);

			// The flight-data tab shows the callsign and a speed in kph.
			screen = phone.Do("nav navbar menu_flightdata");
			Assert.Contains("lblCallSign TextView \"NLW621\"", screen);
			Assert.Matches("lblSpeed TextView \"\\d+ kph\"", screen);
			screen = phone.Do("nav navbar menu_aircraft");
			Assert.Contains("lblTailNumber TextView \"LN-NLB\"", screen);
			Assert.Contains("imgAircraft ImageView <picture", phone.WaitFor("imgAircraft ImageView <picture"));

			// Adding shows a confirmation. The swipe refresh afterwards must not add a second
			// copy, as the Single check at the end shows.
			Assert.Contains("N7 621 added to My Flights", phone.Do("menu action_add_to_my_flights"));
			Assert.Contains("Updating flight information...", phone.Do("swipe layoutSwipeRefresh"));
			phone.WaitFor("Updating flight information...", gone: true);

			// Tapping the departure airport code opens the OSL board and puts OSL into My
			// Airports.
			phone.Do("nav navbar menu_departure", "tap lblDepartureAirportCode");
			screen = phone.WaitFor("== OSL - Oslo Gardermoen Airport ==");
			Assert.Contains("OSL", string.Join(" ", ElvevikApp.Database.GetAirports().Select(p => p.Code)));
			Assert.Single(ElvevikApp.Database.GetMyFlights());
		}

		[Fact]
		public void MyFlightsListsRefreshesAndDeletesTheSavedFlights()
		{
			var phone = TestWeb.Phone();
			// Every N7 621 flight the service finds goes straight into the database. My Flights
			// then shows five rows, with TestWeb.Noon's date in row 1 and the day before in the
			// sticky header.
			foreach (var flight in FlightsByNumber(phone, "N7", 621))
				ElvevikApp.Database.AddMyFlight(new FlightInfo(flight));
			phone.Do("tap btnMyFlights");
			var screen = phone.WaitFor("lblStickyHeader");
			Assert.Equal(5, RowCount(screen));
			Assert.Contains("[1] " + TestWeb.Noon.ToString("ddd d MMM"), screen);
			Assert.Contains("lblStickyHeader TextView \"" + TestWeb.Noon.AddDays(-1).ToString("ddd d MMM") + "\"", screen);

			// Clears the two-minute hold so this refresh is not skipped. The wait allows up to 30
			// s.
			LastRefresh.SetValue(null, null);
			phone.Do("menu refresh");
			screen = phone.WaitFor("Updated just now", ms: 30000);
			Assert.Contains("| Arrived |", screen);
			Assert.Contains("| En-route |", screen);

			// with an arrived flight listed, a refresh sends the others only and misses none
			LastRefresh.SetValue(null, null);
			phone.Do("menu refresh");
			screen = phone.WaitFor("Updating flight information...", gone: true, ms: 30000);
			Assert.Contains("Updated just now", screen);
			Assert.DoesNotContain("Sorry", screen);

			// Deleting the arrived flights leaves three rows and two saved flights.
			screen = phone.Do("menu delete", "tap chkSelectArrived", "tap fabDeleteFlights");
			Assert.Equal(3, RowCount(screen));
			Assert.DoesNotContain("| Arrived |", screen);
			Assert.Equal(2, ElvevikApp.Database.GetMyFlights().Count());
		}

		[Fact]
		public void FlightRemovedInItsDetailsLeavesMyFlights()
		{
			var phone = TestWeb.Phone();
			// Only the last flight found is saved.
			ElvevikApp.Database.AddMyFlight(new FlightInfo(FlightsByNumber(phone, "N7", 621).Last()));
			phone.Do("tap btnMyFlights", "item listViewFlights 0");
			phone.WaitFor("menu: action_remove_from_my_flights");

			// Removing the flight in its details and going back shows an empty My Flights with no
			// error.
			var screen = phone.Do("menu action_remove_from_my_flights", "back");
			Assert.Contains("== My Flights ==", screen);
			Assert.Equal(0, RowCount(screen));
			Assert.DoesNotContain("error", screen);
			Assert.Empty(ElvevikApp.Database.GetMyFlights());
		}

		[Fact]
		public void AddFlightByFlightNumberAddsThePickedFlightToMyFlights()
		{
			// The data folder is kept so the phone can start again later on the same database.
			var dataDir = TestPhone.NewDataDir();
			var phone = TestWeb.Phone(dataDir);
			phone.Do("tap btnMyFlights", "tap fabAddFlight", "tap fabAddFlightByFlightNumber", "tap buttonSelectAirline");
			phone.WaitFor("Fjordfly");
			var screen = phone.Do("type searchCtrl fjord");
			// Picking Fjordfly from the filtered list puts its name on the airline button.
			Assert.Contains("buttonSelectAirline Button \"Fjordfly\"", phone.Do($"item listViewAirlines {Row(screen, "Fjordfly")}"));

			// Flight number 811 with that airline finds FJ 811. Picking it saves the flight and
			// returns to My Flights.
			phone.Do("type editFlightNumber 811", "tap buttonFindFlights");
			screen = phone.WaitFor("FJ 811");
			screen = phone.Do($"item listViewFlights {Row(screen, "FJ 811")}");
			Assert.Contains("== My Flights ==", screen);
			Assert.Contains("FJ 811", screen);
			Assert.Equal("811", ElvevikApp.Database.GetMyFlights().Single().FlightNumber);

			// after a new start the kept flight, read back from the database, refreshes
			LastRefresh.SetValue(null, null);
			phone = TestWeb.Phone(dataDir);
			phone.Do("tap btnMyFlights", "menu refresh");
			screen = phone.WaitFor("| Arrived |", ms: 30000);
			Assert.Contains("| Arrived |", screen);
			Assert.DoesNotContain("Sorry", screen);
			// The refreshed flight shows Arrived, with no "Sorry" error and no lateness text.
			Assert.DoesNotContain(" late", screen);
		}

		[Fact]
		public void AddFlightByFlightNumberAsksForTheAirlineFirst()
		{
			var phone = TestWeb.Phone();
			// Without an airline selected, the search shows this message and lists nothing.
			var screen = phone.Do("tap btnMyFlights", "tap fabAddFlight", "tap fabAddFlightByFlightNumber", "type editFlightNumber 811", "tap buttonFindFlights");
			Assert.Contains("textViewMessageStatus TextView \"Select an airline and enter a flight number.\"", screen);
			Assert.Equal(0, RowCount(screen));
		}
	}
}
