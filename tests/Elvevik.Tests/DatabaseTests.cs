/*
 * Checks the Elvevik database file two ways: through Database's own calls, and by writing raw
 * files in the layout Database.Read expects. xUnit makes a new instance for each test, so the
 * constructor gives each test its own folder and Dispose removes it. Raw files are gzip-compressed
 * BinaryWriter output in this order: the signature string, the version, the preference flags, an
 * airport count with the airports, then a flight count. The version tests use this layout to show
 * what an older or a foreign file does on opening.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Elvevik.Tests
{
	/// <summary>
	/// The database file, each test in its own temp folder; every check reads the file back.
	/// </summary>
	public class DatabaseTests : IDisposable
	{
		/// <summary>
		/// A new Guid for each instance keeps tests from sharing a folder; the "N" format gives 32
		/// hex digits without dashes.
		/// </summary>
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "elvevik-db-" + Guid.NewGuid().ToString("N"));
		private readonly string _file;

		public DatabaseTests()
		{
			Directory.CreateDirectory(_folder);
			_file = Path.Combine(_folder, "elvevik.db");
		}

		public void Dispose()
		{
			// The recursive delete also removes other files a test leaves there, such as the
			// aircraft cache file.
			Directory.Delete(_folder, true);
		}

		private Database Reopened()
		{
			// Returns a Database read again from disk, so an assertion fails if a change was kept
			// only in memory.
			return Database.Open(_file);
		}

		/// <summary>
		/// A file laid out as Database.Read expects, with one airport and no flights.
		/// </summary>
		private void WriteFile(string signature, int version, params bool[] preferences)
		{
			using (var fs = new FileStream(_file, FileMode.Create))
			using (var gz = new GZipStream(fs, CompressionMode.Compress))
			using (var bw = new BinaryWriter(gz))
			{
				bw.Write(signature);
				bw.Write(version);
				// Only as many flags as are passed get written, so a version-1 file can carry
				// three flags and a current one four.
				foreach (var preference in preferences) bw.Write(preference);
				// One airport (Oslo) and then zero flights. Oslo reads back only if the reader
				// took exactly as many flags as were written.
				bw.Write(1);
				Answers.Oslo.Write(bw);
				bw.Write(0);
			}
		}

		[Fact]
		public void Preferences_NewFileHasDefaults_AndSetPreferencesIsWritten()
		{
			Database.Create(_file);
			var db = Reopened();
			// A new file starts with the 24-hour clock off and the other three preferences on.
			Assert.Equal((false, true, true, true), (db.Use24HourClock, db.UseMetricUnits, db.ShowArrivedDepartedFlightsInLightText, db.AddAirportsIBrowseToMyAirports));

			db.SetPreferences(new Preferences(true, false, false, false));

			db = Reopened();
			Assert.Equal((true, false, false, false), (db.Use24HourClock, db.UseMetricUnits, db.ShowArrivedDepartedFlightsInLightText, db.AddAirportsIBrowseToMyAirports));
			Assert.Empty(db.GetAirports());
			Assert.Empty(db.GetMyFlights());
		}

		[Fact]
		public void Airports_AreKeptOncePerCodeInTheOrderAdded()
		{
			Database.Create(_file);
			var db = Reopened();

			db.AddAirport(Answers.Oslo);
			db.AddAirport(Answers.Newark);
			// This airport has the same code as Oslo but other names. The assertions below show it
			// is neither added nor does it replace the first entry.
			db.AddAirport(new Airport("Other", "Elsewhere", "Nowhere", "OSL"));

			var airports = Reopened().GetAirports().ToList();
			Assert.Equal(new[] { "OSL", "EWR" }, airports.Select(p => p.Code));
			Assert.Equal(("Gardermoen", "Oslo", "Norway"), (airports[0].Name, airports[0].City, airports[0].Country));
		}

		[Fact]
		public void Airports_DeleteRemovesTheGivenCodes()
		{
			Database.Create(_file);
			var db = Reopened();
			db.AddAirport(Answers.Oslo);
			db.AddAirport(Answers.Newark);
			db.AddAirport(new Airport("Flesland", "Bergen", "Norway", "BGO"));

			// Two of the three codes are deleted in one call, leaving only EWR.
			db.DeleteAirports(new[] { "OSL", "BGO" });

			Assert.Equal("EWR", Assert.Single(Reopened().GetAirports()).Code);
		}

		[Fact]
		public void MyFlights_AreKeptOnceByDepartureThenCodeThenNumber_AndReadBack()
		{
			Database.Create(_file);
			var db = Reopened();

			// Only this flight departs an hour later. The two identical DY616 adds below are kept
			// once.
			db.AddMyFlight(Answers.Info("DY616", dep: Answers.T + 3600));
			db.AddMyFlight(Answers.Info("SK100", "SAS"));
			db.AddMyFlight(Answers.Info("DY700"));
			db.AddMyFlight(Answers.Info("DY616"));
			db.AddMyFlight(Answers.Info("DY616"));

			var flights = Reopened().GetMyFlights().ToList();
			// DY616, DY700 and SK100 share a departure, so they sort by code (DY before SK) and
			// then by number (616 before 700). The later DY616 comes last.
			Assert.Equal(new[] { "DY616", "DY700", "SK100", "DY616" }, flights.Select(p => p.Code + p.FlightNumber));
			// The scheduled departure read back is 14400 seconds before the dep value passed to
			// Answers.Info.
			Assert.Equal(Answers.Utc(Answers.T + 3600 - 14400), flights[3].DepartureTime.Scheduled);
			var flight = flights[0];
			var added = Answers.Info("DY616");
			Assert.Equal(("Norwegian", "dy.png", "LN-NOL", "Boeing 737"), (flight.Airline, flight.Logo, flight.TailNumber, flight.Model));
			Assert.Equal(("EWR", "B2", "OSL", "D5"), (flight.DepartureAirport.Code, flight.DepartureAirport.Gate, flight.ArrivalAirport.Code, flight.ArrivalAirport.Gate));
			Assert.Equal(added.DepartureTime.Actual, flight.DepartureTime.Actual);
			Assert.Equal(added.ArrivalTime.Actual, flight.ArrivalTime.Actual);
			Assert.Null(flight.ArrivalTime.Estimated);
			Assert.Equal((added.Status.Status, added.Status.SubStatus, added.Status.StatusBkgColor), (flight.Status.Status, flight.Status.SubStatus, flight.Status.StatusBkgColor));
			// The diverted airport comes back as an object, not null.
			Assert.NotNull(flight.DivertedAirport);
		}

		[Fact]
		public void MyFlights_RemoveMatchesTheDepartureAirport_ButIsFlightInMyFlightsDoesNot()
		{
			Database.Create(_file);
			var db = Reopened();
			var flight = Answers.Info();
			var fromElsewhere = Answers.Info(from: "JFK");
			db.AddMyFlight(flight);

			// The copy from JFK counts as present, so this check ignores the departure airport.
			// The removal just below leaves the flight, so removal does compare the airport.
			Assert.True(db.IsFlightInMyFlights(fromElsewhere));
			db.RemoveMyFlight(fromElsewhere);
			Assert.Single(Reopened().GetMyFlights());

			// Moving the departure by 60 seconds is enough to make the check treat it as another
			// flight.
			Assert.False(db.IsFlightInMyFlights(Answers.Info(dep: Answers.T + 60)));
			db.RemoveMyFlight(flight);
			Assert.False(db.IsFlightInMyFlights(flight));
			Assert.Empty(Reopened().GetMyFlights());
		}

		[Theory]
		[InlineData("fdx", 2, "An invalid database signature was detected.")]
		[InlineData("fdb", 3, "An unsupported database version was detected.")]
		public void Open_RejectsAnotherSignatureOrANewerVersion(string signature, int version, string reason)
		{
			// Four flags, as in the current format, so only the signature or the version can cause
			// the failure.
			WriteFile(signature, version, true, true, true, true);

			// Assert.Throws requires exactly Exception, not a subclass. The message is a general
			// line followed by the reason.
			var error = Assert.Throws<Exception>(() => Database.Open(_file));

			Assert.StartsWith("An error occured while opening the Elvevik database.", error.Message);
			Assert.Contains(reason, error.Message);
		}

		[Fact]
		public void Open_Version1FileHasThreePreferences_AndTheFourthIsTrue()
		{
			// Only three flags are written, because a version-1 file carries three.
			WriteFile("fdb", 1, true, false, false);

			var db = Database.Open(_file);

			// The fourth preference, missing from version 1, reads as true.
			Assert.Equal((true, false, false, true), (db.Use24HourClock, db.UseMetricUnits, db.ShowArrivedDepartedFlightsInLightText, db.AddAirportsIBrowseToMyAirports));
			Assert.Equal("OSL", Assert.Single(db.GetAirports()).Code);
		}

		[Fact]
		public void MyFlights_Version1FlightIsReadWithNoDiversion_AndSavedAgain()
		{
			// A flight as format version 1 wrote it: version 1, and no diverted airport at the end.
			var written = new MemoryStream();
			Answers.Info().Write(new BinaryWriter(written));
			var diverted = new MemoryStream();
			new FlightAirportInfo().Write(new BinaryWriter(diverted));
			// The range copies all but the last bytes, as many as an empty FlightAirportInfo
			// writes. This assumes Info()'s diverted airport writes the same number of bytes.
			var bytes = written.ToArray()[..^(int)diverted.Length];
			var reader = new BinaryReader(new MemoryStream(bytes));
			// After the leading string the position is at the flight's version int, which is
			// overwritten in place with 1.
			reader.ReadString();
			BitConverter.GetBytes(1).CopyTo(bytes, reader.BaseStream.Position);

			// The shorter version-1 record reads back with an empty diverted code.
			var flight = FlightInfo.Read(new BinaryReader(new MemoryStream(bytes)));
			Assert.True(string.IsNullOrEmpty(flight.DivertedAirport.Code));

			var saved = new MemoryStream();
			// Writing it again uses the current format, and that must also read back.
			flight.Write(new BinaryWriter(saved));
			saved.Position = 0;
			Assert.Equal("616", FlightInfo.Read(new BinaryReader(saved)).FlightNumber);
		}

		[Fact]
		public void AircraftCache_FileReadsBackWhatThePageGave()
		{
			var file = Path.Combine(_folder, "LN-NOL.dat");

			// Parses the sample aircraft page, writes the cache file and reads it back. Every
			// parsed field must survive, including the empty Series.
			AircraftInfo.FromHtml(ParserTests.AircraftPage, "LN-NOL").ToFile(file);
			var aircraft = AircraftInfo.FromFile(file);

			Assert.Equal(("LN-NOL", "Norwegian", "Boeing 737-8JP", "737-8JP", 2), (aircraft.RegNumber, aircraft.Airline, aircraft.LongName, aircraft.ModelNumber, aircraft.JetEngines));
			Assert.Equal((new DateTime(1998, 5, 12), new DateTime(2010, 2, 1)), (aircraft.DateRegistered, aircraft.DateDelivered));
			Assert.Equal(("12 years", "NAX", "B738", ""), (aircraft.Age, aircraft.ImgAirlineCode, aircraft.ImgAircraftType, aircraft.Series));
		}
	}
}
