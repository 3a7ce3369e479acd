/*
 * Keeps the user's preferences, saved airports and saved flights in memory and stores them in one
 * gzip-compressed binary file. Open reads an existing file, and Create writes a new one holding
 * the default preferences. After that, each changing method edits the lists and then rewrites the
 * whole file. Airports and flights are cloned on the way in and on the way out, so callers never
 * hold the stored objects. The layout is signature, version, preference flags, then count-prefixed
 * airport and flight records, and Read and Write must keep that order in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Elvevik.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elvevik
{
	internal class Database
	{
		/// <summary>
		/// Version 2 added the fourth preference flag; Read accepts any file version up to this
		/// value.
		/// </summary>
		private const string Signature = "fdb";
		private const int Version = 2;

		private string _filename;

		private List<Airport> _airports = new List<Airport>();
		private List<FlightInfo> _myFlights = new List<FlightInfo>();

		public static void Create(string filename)
		{
			var db = new Database();
			db._filename = filename;
			db.Write();
		}

		public static Database Open(string filename)
		{
			var db = new Database();

			db._filename = filename;

			try
			{
				db.Read();
				return db;
			}
			catch (Exception ex)
			{
				// The failure from Read is folded into one message string rather than kept as an
				// inner exception.
				throw new Exception(string.Format("An error occured while opening the Elvevik database.\n{0}", ExceptionHelper.GetFullMessage(ex)));
			}
		}

		private Database()
		{
			// setup defaults
			this.Use24HourClock = false;
			this.UseMetricUnits = true;
			this.ShowArrivedDepartedFlightsInLightText = true;
			this.AddAirportsIBrowseToMyAirports = true;
		}

		public bool Use24HourClock { get; private set; }
		public bool UseMetricUnits { get; private set; }
		public bool ShowArrivedDepartedFlightsInLightText { get; private set; }
		public bool AddAirportsIBrowseToMyAirports { get; private set; }

		public void SetPreferences(Preferences prefs)
		{
			this.Use24HourClock = prefs.Use24HourClock;
			this.UseMetricUnits = prefs.UseMetricUnits;
			this.ShowArrivedDepartedFlightsInLightText = prefs.ShowArrivedDepartedFlightsInLightText;
			this.AddAirportsIBrowseToMyAirports = prefs.AddAirportsIBrowseToMyAirports;
			this.Write();
		}

		public void AddAirport(Airport airport)
		{
			// disregard if the airport already exists in the database
			if (_airports.Any(p => p.Code == airport.Code)) return;

			// clone and add to database
			_airports.Add(airport.Clone());

			// write out the updated database
			Write();
		}

		public IEnumerable<Airport> GetAirports()
		{
			var airports = new List<Airport>();
			foreach (var airport in _airports)
			{
				// send a clone of the data so the database remains unaffected
				airports.Add(airport.Clone());
			}
			return airports;
		}

		public void DeleteAirports(IEnumerable<string> codes)
		{
			// remove the airports
			_airports = this._airports.Where(p => !codes.Contains(p.Code)).ToList();

			// write out the updated database
			Write();
		}

		public void AddMyFlight(FlightInfo flight)
		{
			// Removing any matching entry first keeps one entry per flight. The list is then
			// re-sorted by scheduled departure, then Code, then flight number.
			RemoveMyFlight(flight);

			_myFlights.Add(flight.Clone());
			_myFlights = _myFlights.OrderBy(p => p.DepartureTime.Scheduled.Value).ThenBy(p => p.Code).ThenBy(p => p.FlightNumber).ToList();

			Write();
		}

		public void UpdateMyFlight(FlightInfo flight)
		{
			RemoveMyFlight(flight);

			_myFlights.Add(flight.Clone());
			_myFlights = _myFlights.OrderBy(p => p.DepartureTime.Scheduled.Value).ThenBy(p => p.Code).ThenBy(p => p.FlightNumber).ToList();

			Write();
		}

		public void RemoveMyFlight(FlightInfo flight)
		{
			// A flight matches on Code, FlightNumber, departure airport code and scheduled
			// departure time. A match triggers its own write, so adding or updating a stored
			// flight writes the file twice.
			var existingFlight = _myFlights.FirstOrDefault(p => p.Code == flight.Code && p.FlightNumber == flight.FlightNumber && p.DepartureAirport.Code == flight.DepartureAirport.Code && p.DepartureTime.Scheduled == flight.DepartureTime.Scheduled);
			if (existingFlight != null)
			{
				_myFlights.Remove(existingFlight);
				Write();
			}
		}

		public bool IsFlightInMyFlights(FlightInfo flight)
		{
			// This check compares Code, FlightNumber and scheduled departure only, without the
			// departure airport that RemoveMyFlight also compares.
			return _myFlights.Any(p => p.Code == flight.Code && p.FlightNumber == flight.FlightNumber && p.DepartureTime.Scheduled.Value == flight.DepartureTime.Scheduled.Value);
		}

		public void DeleteMyFlights(IEnumerable<FlightInfo> flights)
		{
			// Several flights are removed with one write at the end, and with no write at all if
			// no flight matched.
			bool writeNeeded = false;

			foreach (var flight in flights)
			{
				FlightInfo myflight = _myFlights.FirstOrDefault(p => p.Code == flight.Code && p.FlightNumber == flight.FlightNumber && p.DepartureTime.Scheduled == flight.DepartureTime.Scheduled);
				if (myflight != null)
				{
					// remove the flight item
					_myFlights.Remove(myflight);
					writeNeeded = true;
				}
			}

			if (writeNeeded)
			{
				// write out the updated database
				Write();
			}
		}

		public IEnumerable<FlightInfo> GetMyFlights()
		{
			var flights = new List<FlightInfo>();

			foreach (var myflight in _myFlights)
			{
				// send a clone of the data so the database remains unaffected
				flights.Add(myflight.Clone());
			}

			return flights;
		}

		private void Read()
		{
			using (var fs = new FileStream(_filename, FileMode.Open))
			using (var decompressed = new GZipStream(fs, CompressionMode.Decompress))
			using (var br = new BinaryReader(decompressed))
			{
				// get the signature
				if (!br.ReadString().Equals(Signature)) throw new Exception("An invalid database signature was detected.");

				// get the version
				var ver = br.ReadInt32();
				if (ver > Version) throw new Exception("An unsupported database version was detected.");

				// get the preferences
				this.Use24HourClock = br.ReadBoolean();
				this.UseMetricUnits = br.ReadBoolean();
				this.ShowArrivedDepartedFlightsInLightText = br.ReadBoolean();
				// Version 1 files lack the fourth flag, so it defaults to true and is read only
				// when ver is 2 or more. A version 1 file therefore yields true, while a version 2
				// file yields the stored value.
				this.AddAirportsIBrowseToMyAirports = true;
				if (ver >= 2) this.AddAirportsIBrowseToMyAirports = br.ReadBoolean();

				// get the airports
				_airports.Clear();
				var count = br.ReadInt32();
				for (var i = 0; i < count; i++)
				{
					var airport = Airport.Read(br);
					_airports.Add(airport);
				}

				// get the myflights
				_myFlights.Clear();
				count = br.ReadInt32();
				for (var i = 0; i < count; i++)
				{
					var myFlight = FlightInfo.Read(br);
					_myFlights.Add(myFlight);
				}
			}
		}

		public void Write()
		{
			try
			{
				// FileMode.Create truncates any existing file, so the whole database is written
				// from memory on every call. Any failure is rethrown with the original exception
				// as the inner one.
				using (var fs = new FileStream(_filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
				using (var compress = new GZipStream(fs, CompressionMode.Compress))
				using (var bw = new BinaryWriter(compress))
				{
					// write out the signature
					bw.Write(Signature);

					// write out the version
					bw.Write(Version);

					// write out the preferences
					bw.Write(this.Use24HourClock);
					bw.Write(this.UseMetricUnits);
					bw.Write(this.ShowArrivedDepartedFlightsInLightText);
					bw.Write(this.AddAirportsIBrowseToMyAirports);

					// write out the airports
					bw.Write(_airports.Count);
					for (var i = 0; i < _airports.Count; i++)
					{
						_airports[i].Write(bw);
					}

					// write out the myflights
					bw.Write(_myFlights.Count);
					for (var i = 0; i < _myFlights.Count; i++)
					{
						_myFlights[i].Write(bw);
					}

					bw.Close();
				}
			}
			catch (Exception ex)
			{
				throw new Exception("An error occured writing the Elvevik database.", ex);
			}
		}
	}
}
