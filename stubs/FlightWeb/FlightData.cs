// The replacement for the flight-data web services (a stand-in, written from the app's requests
// and parsers): the data set read from data/, and the flights made from its timetable for
// yesterday, today and tomorrow, whose status, times and position follow the server's clock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace FlightWeb
{
	sealed class AirportData
	{
		public string Iata, Icao, Name, City, Country, CountryCode, TimezoneName, TimezoneAbbr, TimezoneAbbrName, Homepage;
		public double Latitude, Longitude;
		public int ElevationFt, OffsetSeconds;
		public string[] Terminals;

		/// <summary>
		/// The offset is fixed per airport, so local times here never shift for daylight saving,
		/// unlike real airport clocks in zones that keep it.
		/// </summary>
		public DateTime ToLocal(DateTime utc) { return utc.AddSeconds(OffsetSeconds); }
	}

	sealed class AirlineData
	{
		public string Name, Icao, Iata, Logo;
	}

	sealed class AircraftData
	{
		public string Tail, Operator, Type, Model, LongName, Series, ConstructionNumber, AdsHex;
		public int Engines;
		public DateTime FirstFlight, Rollout, Delivered, Registered;
	}

	sealed class TimetableRow
	{
		public int Index;
		public AirlineData Airline;
		public string Number, Tail;
		public AirportData From, To;
		public TimeSpan Departure;
		public int Minutes;
		public string[] Codeshares;
	}

	sealed class Review
	{
		public string Airport, Author, Comment;
		public DateTime Date;
		public int Overall;
		public int[] Scores;
	}

	enum Phase { Scheduled, Airborne, Landed, Canceled }

	/// <summary>
	/// One flight of a timetable row on one local departure date. All times are UTC.
	/// </summary>
	sealed class Flight
	{
		public TimetableRow Row;
		public DateTime LocalDate;
		public long Id;
		public DateTime ScheduledDeparture, ScheduledArrival;
		public int DepartureDelay, ArrivalDelay;
		public bool Canceled;
		public AircraftData Aircraft;

		public AirlineData Airline { get { return Row.Airline; } }
		public AirportData From { get { return Row.From; } }
		public AirportData To { get { return Row.To; } }
		public string Code { get { return Row.Airline.Iata + Row.Number; } }
		public string Callsign { get { return Row.Airline.Icao + Row.Number; } }
		public DateTime ActualDeparture { get { return ScheduledDeparture.AddMinutes(DepartureDelay); } }
		public DateTime ActualArrival { get { return ScheduledArrival.AddMinutes(ArrivalDelay); } }
		public double DistanceKm { get { return FlightData.DistanceKm(From.Latitude, From.Longitude, To.Latitude, To.Longitude); } }

		public Phase PhaseAt(DateTime now)
		{
			if (Canceled) return Phase.Canceled;
			if (now < ActualDeparture) return Phase.Scheduled;
			return now < ActualArrival ? Phase.Airborne : Phase.Landed;
		}

		/// <summary>Estimates are published from three hours before the scheduled departure.</summary>
		public bool EstimatesKnown(DateTime now) { return !Canceled && now >= ScheduledDeparture.AddHours(-3); }

		public DateTime? RealDeparture(DateTime now) { return PhaseAt(now) >= Phase.Airborne && !Canceled ? ActualDeparture : (DateTime?)null; }
		public DateTime? RealArrival(DateTime now) { return PhaseAt(now) == Phase.Landed ? ActualArrival : (DateTime?)null; }
		public DateTime? EstimatedDeparture(DateTime now) { return PhaseAt(now) == Phase.Scheduled && EstimatesKnown(now) ? ActualDeparture : (DateTime?)null; }
		public DateTime? EstimatedArrival(DateTime now) { return PhaseAt(now) <= Phase.Airborne && EstimatesKnown(now) ? ActualArrival : (DateTime?)null; }

		public string DepartureTerminal { get { return Terminal(From); } }
		public string ArrivalTerminal { get { return Terminal(To); } }
		public string DepartureGate { get { return Gate(From, "dep"); } }
		public string ArrivalGate { get { return Gate(To, "arr"); } }
		public string Baggage { get { return (1 + FlightData.Hash(Id + "belt") % 8).ToString(); } }

		string Terminal(AirportData airport)
		{
			if (airport.Terminals.Length == 0) return null;
			return airport.Terminals[FlightData.Hash(Airline.Icao + airport.Iata) % (uint)airport.Terminals.Length];
		}

		string Gate(AirportData airport, string side)
		{
			var h = FlightData.Hash(Id + side);
			if (airport.Terminals.Length == 0) return (1 + h % 20).ToString();
			return "ABCDEF"[(int)(h % 6)] + (1 + h / 6 % 28).ToString();
		}

		/// <summary>
		/// Where the aircraft is at the given time: on the great circle between the airports,
		/// climbing for 20 minutes after departure and descending for 25 before arrival.
		/// </summary>
		public (double Lat, double Lon, int AltitudeFt, int SpeedMph, int Course, int VrateMps) PositionAt(DateTime now)
		{
			var total = (ActualArrival - ActualDeparture).TotalMinutes;
			var flown = Math.Clamp((now - ActualDeparture).TotalMinutes, 0, total);
			var (lat, lon) = FlightData.Intermediate(From.Latitude, From.Longitude, To.Latitude, To.Longitude, flown / total);
			if (flown >= total)
				return (To.Latitude, To.Longitude, 0, 0, (int)Math.Round((FlightData.Bearing(To.Latitude, To.Longitude, From.Latitude, From.Longitude) + 180) % 360), 0);
			var course = (int)Math.Round(FlightData.Bearing(lat, lon, To.Latitude, To.Longitude));

			var km = DistanceKm;
			var cruise = km < 300 ? 17000 : km < 600 ? 25000 : km < 1200 ? 33000 : 37000;
			var turboprop = Aircraft != null && (Aircraft.Type.StartsWith("DH8") || Aircraft.Type.StartsWith("AT"));
			var cruiseMph = turboprop ? 310 : 470;
			var k = Math.Min(1.0, Math.Min(flown / 20, (total - flown) / 25));
			var altitude = (int)(Math.Round(cruise * k / 100) * 100);
			var speed = (int)Math.Round(160 + (cruiseMph - 160) * k);
			var vrate = flown < 20 && k < 1 ? (int)Math.Round(cruise * 0.3048 / 1200) : total - flown < 25 && k < 1 ? -(int)Math.Round(cruise * 0.3048 / 1500) : 0;
			return (Math.Round(lat, 4), Math.Round(lon, 4), altitude, speed, course, vrate);
		}
	}

	/// <summary>
	/// The data set: read once from the data folder.
	/// </summary>
	sealed class FlightData
	{
		const long IdBase = 1000000000;
		static readonly DateTime IdEpoch = new DateTime(2000, 1, 1);

		public List<AirportData> Airports = new List<AirportData>();
		public List<AirlineData> Airlines = new List<AirlineData>();
		public List<AircraftData> Aircraft = new List<AircraftData>();
		public List<TimetableRow> Timetable = new List<TimetableRow>();
		public List<Review> Reviews = new List<Review>();
		public Dictionary<string, string> Countries = new Dictionary<string, string>();
		public Dictionary<string, string> CodeReplacements = new Dictionary<string, string>();
		public HashSet<string> AsteriskCodes = new HashSet<string>();
		public string Folder;

		public static FlightData Load(string folder)
		{
			var d = new FlightData { Folder = folder };
			foreach (var f in Read(folder, "countries.txt"))
				d.Countries[f[0]] = f[1];
			foreach (var f in Read(folder, "airports.txt"))
				d.Airports.Add(new AirportData {
					Iata = f[0], Icao = f[1], Name = f[2], City = f[3], Country = f[4], CountryCode = d.Countries[f[4]],
					Latitude = Num(f[5]), Longitude = Num(f[6]), ElevationFt = int.Parse(f[7]),
					TimezoneName = f[8], TimezoneAbbr = f[9], TimezoneAbbrName = f[10], OffsetSeconds = int.Parse(f[11]),
					Terminals = f[12].Split(' ', StringSplitOptions.RemoveEmptyEntries), Homepage = f[13] });
			foreach (var f in Read(folder, "airlines.txt"))
				d.Airlines.Add(new AirlineData { Name = f[0], Icao = f[1], Iata = f[2], Logo = f[3] });
			foreach (var f in Read(folder, "aircraft.txt"))
				d.Aircraft.Add(new AircraftData {
					Tail = f[0], Operator = f[1], Type = f[2], Model = f[3], LongName = f[4], Series = f[5],
					ConstructionNumber = f[6], AdsHex = f[7], Engines = int.Parse(f[8]),
					FirstFlight = Date(f[9]), Rollout = Date(f[10]), Delivered = Date(f[11]), Registered = Date(f[12]) });
			foreach (var f in Read(folder, "timetable.txt"))
				d.Timetable.Add(new TimetableRow {
					Index = d.Timetable.Count, Airline = d.Airlines.First(p => p.Iata == f[0]), Number = f[1],
					From = d.FindAirport(f[2]), To = d.FindAirport(f[3]),
					Departure = TimeSpan.ParseExact(f[4], "hh\\:mm", CultureInfo.InvariantCulture), Minutes = int.Parse(f[5]),
					Tail = f[6], Codeshares = f[7].Split(' ', StringSplitOptions.RemoveEmptyEntries) });
			foreach (var f in Read(folder, "reviews.txt"))
				d.Reviews.Add(new Review {
					Airport = f[0], Author = f[1], Date = DateTime.ParseExact(f[2], "yyyy-MM-dd", CultureInfo.InvariantCulture),
					Overall = int.Parse(f[3]), Scores = f[4].Split(' ').Select(int.Parse).ToArray(), Comment = f[5] });
			foreach (var pair in File.ReadAllText(Path.Combine(folder, "_codeReplace.dat")).Split((char[])null, StringSplitOptions.RemoveEmptyEntries)) {
				var parts = pair.Split('\\');
				if (parts.Length == 2)
					d.CodeReplacements[parts[1]] = parts[0];
			}
			d.AsteriskCodes.UnionWith(File.ReadAllText(Path.Combine(folder, "_codeAsterisk.dat")).Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
			return d;
		}

		static IEnumerable<string[]> Read(string folder, string name)
		{
			return File.ReadAllLines(Path.Combine(folder, name))
				.Where(p => p.Trim().Length > 0 && !p.StartsWith("#"))
				.Select(p => p.Split('|').Select(q => q.Trim()).ToArray());
		}

		static double Num(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }
		static DateTime Date(string s) { return DateTime.ParseExact(s, "dd-MM-yyyy", CultureInfo.InvariantCulture); }

		public AirportData FindAirport(string code)
		{
			return code == null ? null : Airports.FirstOrDefault(p => string.Equals(p.Iata, code.Trim(), StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// An airline by IATA or ICAO code, or by the flight-tracker's own form of its code: a
		/// trailing "*" or a code from the substitution list.
		/// </summary>
		public AirlineData FindAirline(string code)
		{
			if (string.IsNullOrEmpty(code)) return null;
			code = code.Trim().TrimEnd('*').ToUpperInvariant();
			if (CodeReplacements.TryGetValue(code, out var original)) code = original;
			return Airlines.FirstOrDefault(p => p.Iata == code) ?? Airlines.FirstOrDefault(p => p.Icao == code);
		}

		/// <summary>
		/// The flight-status site's own form of an airline's code: "FJ*" for a code on the
		/// asterisk list, the replacement for one on the substitution list (K5 gives SKG), else
		/// the IATA code. Its tracker, live status and terminals answer only to this form.
		/// </summary>
		public string SiteCode(AirlineData airline)
		{
			if (AsteriskCodes.Contains(airline.Iata)) return airline.Iata + "*";
			return CodeReplacements.FirstOrDefault(p => p.Value == airline.Iata).Key ?? airline.Iata;
		}

		public bool IsSiteCode(AirlineData airline, string code)
		{
			return string.Equals(SiteCode(airline), code?.Trim(), StringComparison.OrdinalIgnoreCase);
		}

		public AircraftData FindAircraft(string tail)
		{
			return Aircraft.FirstOrDefault(p => string.Equals(p.Tail, tail, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Every flight of the timetable on yesterday, today and tomorrow, each day counted at the
		/// departure airport.
		/// </summary>
		public IEnumerable<Flight> Flights(DateTime now)
		{
			foreach (var row in Timetable) {
				var today = row.From.ToLocal(now).Date;
				for (int day = -1; day <= 1; day++)
					yield return MakeFlight(row, today.AddDays(day));
			}
		}

		public Flight FindFlight(long id, DateTime now)
		{
			var days = (id - IdBase) / 1000;
			var index = (int)((id - IdBase) % 1000) - 1;
			if (id < IdBase || index < 0 || index >= Timetable.Count) return null;
			var row = Timetable[index];
			var date = IdEpoch.AddDays(days);
			var today = row.From.ToLocal(now).Date;
			return Math.Abs((date - today).TotalDays) <= 1 ? MakeFlight(row, date) : null;
		}

		/// <summary>
		/// Builds one flight. Its delay (or cancellation) is drawn from a hash of its number and
		/// date, so every request sees the same flight.
		/// </summary>
		Flight MakeFlight(TimetableRow row, DateTime localDate)
		{
			var departure = localDate.Add(row.Departure).AddSeconds(-row.From.OffsetSeconds);
			var h = Hash(row.Airline.Iata + row.Number + localDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
			var r = h % 100;
			var delay = r < 75 ? (int)(h / 100 % 8) : r < 93 ? 12 + (int)(h / 100 % 35) : 50 + (int)(h / 100 % 70);
			return new Flight {
				Row = row, LocalDate = localDate,
				Id = IdBase + (long)(localDate - IdEpoch).TotalDays * 1000 + row.Index + 1,
				ScheduledDeparture = departure, ScheduledArrival = departure.AddMinutes(row.Minutes),
				DepartureDelay = delay, ArrivalDelay = delay + (int)(h / 10000 % 13) - 8,
				Canceled = r < 3,
				Aircraft = FindAircraft(row.Tail),
			};
		}

		public static uint Hash(string s)
		{
			uint h = 2166136261;
			foreach (var c in s) {
				h ^= c;
				h *= 16777619;
			}
			return h ^ (h >> 15);
		}

		public static long Unix(DateTime utc) { return (long)(utc - DateTime.UnixEpoch).TotalSeconds; }

		public static double DistanceKm(double lat1, double lon1, double lat2, double lon2)
		{
			return 6371.0 * Angle(lat1, lon1, lat2, lon2);
		}

		static double Rad(double deg) { return deg * Math.PI / 180; }
		static double Deg(double rad) { return rad * 180 / Math.PI; }

		static double Angle(double lat1, double lon1, double lat2, double lon2)
		{
			var a = Math.Pow(Math.Sin(Rad(lat2 - lat1) / 2), 2) + Math.Cos(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Pow(Math.Sin(Rad(lon2 - lon1) / 2), 2);
			return 2 * Math.Asin(Math.Min(1, Math.Sqrt(a)));
		}

		public static double Bearing(double lat1, double lon1, double lat2, double lon2)
		{
			var y = Math.Sin(Rad(lon2 - lon1)) * Math.Cos(Rad(lat2));
			var x = Math.Cos(Rad(lat1)) * Math.Sin(Rad(lat2)) - Math.Sin(Rad(lat1)) * Math.Cos(Rad(lat2)) * Math.Cos(Rad(lon2 - lon1));
			return (Deg(Math.Atan2(y, x)) + 360) % 360;
		}

		/// <summary>The point the given fraction of the way along the great circle.</summary>
		public static (double Lat, double Lon) Intermediate(double lat1, double lon1, double lat2, double lon2, double f)
		{
			var d = Angle(lat1, lon1, lat2, lon2);
			if (d < 1e-9) return (lat1, lon1);
			var a = Math.Sin((1 - f) * d) / Math.Sin(d);
			var b = Math.Sin(f * d) / Math.Sin(d);
			var x = a * Math.Cos(Rad(lat1)) * Math.Cos(Rad(lon1)) + b * Math.Cos(Rad(lat2)) * Math.Cos(Rad(lon2));
			var y = a * Math.Cos(Rad(lat1)) * Math.Sin(Rad(lon1)) + b * Math.Cos(Rad(lat2)) * Math.Sin(Rad(lon2));
			var z = a * Math.Sin(Rad(lat1)) + b * Math.Sin(Rad(lat2));
			return (Deg(Math.Atan2(z, Math.Sqrt(x * x + y * y))), Deg(Math.Atan2(y, x)));
		}
	}
}
