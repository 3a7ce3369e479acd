/*
 * Captures a flight's live state from a flight-tracker page. Phase, call sign, bearing and heading
 * come from the JSON assigned to __NEXT_DATA__. Position, speed, altitude, course, vertical rate
 * and the three flight-time figures come from plain text scans of the same page. Each part uses
 * its own search from the start of the page, so a part that fails leaves its fields null or 0
 * without stopping the others. When the caller reports the flight as landed, the motion values are
 * forced to a landed state whatever the page says. The binary format follows the same signature,
 * version and fixed field order in both Write and Read.
 */
using System;
using System.IO;
using Elvevik.Utility;
using Newtonsoft.Json.Linq;

namespace Elvevik
{
	class AircraftTravelParms
	{
		private const string Signature = "atp";
		private const int Version = 1;

		private AircraftTravelParms()
		{
		}

		public string CallSign
		{
			get;
			private set;
		}

		public string Phase
		{
			get;
			private set;
		}

		public string Bearing
		{
			get;
			private set;
		}

		public string Heading
		{
			get;
			private set;
		}

		public string Longitude
		{
			get;
			private set;
		}

		public string Latitude
		{
			get;
			private set;
		}

		public double SpeedMph
		{
			get;
			private set;
		}

		public double SpeedKph
		{
			get;
			private set;
		}

		public double AltitudeFt
		{
			get;
			private set;
		}

		public double AltitudeMeters
		{
			get;
			private set;
		}

		public int Course
		{
			get;
			private set;
		}

		public int VrateMps
		{
			get;
			private set;
		}

		public int TotalFlightTimeMins
		{
			get;
			private set;
		}

		public int ElapsedFlightTimeMins
		{
			get;
			private set;
		}

		public int RemainingFlightTimeMins
		{
			get;
			private set;
		}

		/// <summary>
		/// hasLanded is the caller's own knowledge that the flight has landed. It overrides the
		/// page, which may still show the flight in the air.
		/// </summary>
		public static AircraftTravelParms FromJson(string json, bool hasLanded)
		{
			var ap = new AircraftTravelParms();

			var sp = new StringParser(json);
			try
			{
				string nextData = null;
				// The JSON is the text from after "__NEXT_DATA__ = " up to "module={}". Parse
				// errors are caught below.
				if (sp.skipToEndOf("__NEXT_DATA__ = ") && sp.extractTo("module={}", ref nextData))
				{
					JToken jt = JObject.Parse(nextData);
					jt = jt.SelectToken("props");
					// Without "props", the flight note is left at its defaults; the text scans
					// below still run.
					if (jt != null)
					{
						ap.Phase = JsonHelper.GetProperty(jt, "initialState.flightTracker.flight.flightNote.phase");
						// The page's "Landed" becomes "Landing" until the caller confirms the
						// landing. When hasLanded is true, Phase is set to "Landed" again at the
						// end.
						if (ap.Phase == "Landed" && !hasLanded) ap.Phase = "Landing";
						ap.CallSign = JsonHelper.GetProperty(jt, "initialState.flightTracker.flight.positional.flexTrack.callsign");
						ap.Bearing = JsonHelper.GetProperty(jt, "initialState.flightTracker.flight.positional.flexTrack.bearing");
						ap.Heading = JsonHelper.GetProperty(jt, "initialState.flightTracker.flight.positional.flexTrack.heading");
					}
				}
			}
			catch (Exception)
			{
				// A page JSON that can't be read leaves the flight note at its defaults; the
				// text scans below still run.
			}

			// A fresh parser starts this scan at the top of the page, however far the JSON
			// extraction moved.
			sp = new StringParser(json);

			string positionsLonStr = null;
			string positionsLatStr = null;
			string positionsSpeedMphStr = null;
			string positionsAltFtStr = null;
			string positionsDateTimeStr = null;
			string positionsCourseStr = null;
			string positionsVrateMpsStr = null;
			DateTime positionsDateTime = DateTime.MinValue;

			// Each marker is searched after the previous one, so the values come from fields in
			// the order they appear after the first "positions". Course and vertical rate are
			// looked for only when all five earlier markers match.
			if (sp.skipToEndOf("\"positions\":") && sp.skipToEndOf("\"lon\":") && sp.extractTo(",", ref positionsLonStr) &&
				sp.skipToEndOf("\"lat\":") && sp.extractTo(",", ref positionsLatStr) && sp.skipToEndOf("\"speedMph\":") &&
				sp.extractTo(",", ref positionsSpeedMphStr) && sp.skipToEndOf("\"altitudeFt\":") &&
				sp.extractTo(",", ref positionsAltFtStr) && sp.skipToEndOf("\"date\":") &&
				sp.extractTo(",", ref positionsDateTimeStr))
			{
				DateTime.TryParse(positionsDateTimeStr.Replace("\"", string.Empty), out positionsDateTime);
				if (sp.skipToEndOf("\"course\":") && sp.extractTo(",", ref positionsCourseStr) &&
					sp.skipToEndOf("\"vrateMps\":"))
				{
					sp.extractTo(",", ref positionsVrateMpsStr);
				}
			}

			sp.resetPosition();

			string flightTimeTotalStr = null;
			string flightTimeElapsedStr = null;
			string flightTimeRemainingStr = null;

			// After ">Flight Time<", the next three "labeled-columns__Value" elements hold total,
			// elapsed and remaining time, in that order. Each value is the text between '">' and
			// the next '<'.
			if (sp.skipToEndOf(">Flight Time<") && sp.skipToEndOf("labeled-columns__Value") && sp.skipToEndOf("\">") &&
				sp.extractTo("<", ref flightTimeTotalStr) && sp.skipToEndOf("labeled-columns__Value") && sp.skipToEndOf("\">") &&
				sp.extractTo("<", ref flightTimeElapsedStr) && sp.skipToEndOf("labeled-columns__Value") && sp.skipToEndOf("\">"))
			{
				sp.extractTo("<", ref flightTimeRemainingStr);
			}

			ap.Longitude = positionsLonStr;
			ap.Latitude = positionsLatStr;

			double val = 0;
			if (!string.IsNullOrEmpty(positionsSpeedMphStr) && double.TryParse(positionsSpeedMphStr, out val))
			{
				ap.SpeedMph = val;
				// Uses a factor of 1.6, so 500 mph gives 800 kph.
				ap.SpeedKph = val * 1.6;
			}

			if (!string.IsNullOrEmpty(positionsAltFtStr) && double.TryParse(positionsAltFtStr, out val))
			{
				ap.AltitudeFt = val;
				// 35000 ft times 0.3048 gives 10668 m.
				ap.AltitudeMeters = val * 0.3048;
			}

			int intVal;
			// TryParse yields 0 for null or unparseable text, so a missing course or vertical rate
			// reads as 0.
			int.TryParse(positionsCourseStr, out intVal);
			ap.Course = intVal;
			int.TryParse(positionsVrateMpsStr, out intVal);
			ap.VrateMps = intVal;

			ap.TotalFlightTimeMins = TimeStringToMinutes(flightTimeTotalStr);
			ap.ElapsedFlightTimeMins = TimeStringToMinutes(flightTimeElapsedStr);
			ap.RemainingFlightTimeMins = TimeStringToMinutes(flightTimeRemainingStr);

			if (hasLanded) // Sometimes the json string is from a cache that does not reflect the airplane has landed...
			{
				ap.Phase = "Landed";
				ap.Bearing = string.Empty;
				ap.Heading = string.Empty;
				ap.SpeedMph = 0;
				ap.SpeedKph = 0;
				ap.AltitudeFt = 0;
				ap.AltitudeMeters = 0;
				// Elapsed is set equal to total, so a landed flight shows as complete.
				ap.ElapsedFlightTimeMins = ap.TotalFlightTimeMins;
				ap.RemainingFlightTimeMins = 0;
			}

			return ap;
		}

		/// <summary>
		/// Reads fields in the exact order Write emits them. Null strings written as empty come
		/// back as empty.
		/// </summary>
		public static AircraftTravelParms Read(BinaryReader br)
		{
			try
			{
				if (!br.ReadString().Equals(Signature))
				{
					throw new Exception("An invalid aircraft travel parameters signature was detected.");
				}
				if (br.ReadInt32() > Version)
				{
					throw new Exception("An unsupported aircraft travel parameters version was detected.");
				}
				return new AircraftTravelParms
				{
					CallSign = br.ReadString(),
					Phase = br.ReadString(),
					Bearing = br.ReadString(),
					Heading = br.ReadString(),
					Longitude = br.ReadString(),
					Latitude = br.ReadString(),
					SpeedMph = br.ReadDouble(),
					SpeedKph = br.ReadDouble(),
					AltitudeFt = br.ReadDouble(),
					AltitudeMeters = br.ReadDouble(),
					Course = br.ReadInt32(),
					VrateMps = br.ReadInt32(),
					TotalFlightTimeMins = br.ReadInt32(),
					ElapsedFlightTimeMins = br.ReadInt32(),
					RemainingFlightTimeMins = br.ReadInt32()
				};
			}
			catch (Exception ex)
			{
				throw new Exception("An error occured reading the aircraft travel parameters.", ex);
			}
		}

		/// <summary>
		/// Null strings are written as empty, because BinaryWriter throws on a null string.
		/// </summary>
		public void Write(BinaryWriter bw)
		{
			try
			{
				bw.Write(Signature);
				bw.Write(Version);
				bw.Write(CallSign == null ? string.Empty : CallSign);
				bw.Write(Phase == null ? string.Empty : Phase);
				bw.Write(Bearing == null ? string.Empty : Bearing);
				bw.Write(Heading == null ? string.Empty : Heading);
				bw.Write(Longitude == null ? string.Empty : Longitude);
				bw.Write(Latitude == null ? string.Empty : Latitude);
				bw.Write(SpeedMph);
				bw.Write(SpeedKph);
				bw.Write(AltitudeFt);
				bw.Write(AltitudeMeters);
				bw.Write(Course);
				bw.Write(VrateMps);
				bw.Write(TotalFlightTimeMins);
				bw.Write(ElapsedFlightTimeMins);
				bw.Write(RemainingFlightTimeMins);
			}
			catch (Exception ex)
			{
				throw new Exception("An error occured writing the aircraft travel parameters.", ex);
			}
		}

		public AircraftTravelParms Clone()
		{
			return (AircraftTravelParms)this.MemberwiseClone();
		}

		/// <summary>
		/// Accepts "Xh Ym", "Xh" or "Ym": the string is split on whitespace and 'h' and 'm' are
		/// removed from each token. For example, "5h 15m" gives tokens "5" and "15", which makes
		/// 315 minutes, and "45m" gives 45. Null gives 0, and any number that does not parse counts
		/// as 0.
		/// </summary>
		public static int TimeStringToMinutes(string timeString)
		{
			int hours = 0;
			int mins = 0;
			if (timeString != null)
			{
				// An 'h' anywhere in the string decides whether the first number counts as hours
				// or minutes.
				var hrsExists = timeString.Contains("h");
				var tokens = timeString.Split();
				for (int i = 0; i < tokens.Length; i++)
				{
					tokens[i] = tokens[i].Replace("h", string.Empty).Replace("m", string.Empty);
				}
				if (tokens.Length > 0)
				{
					var firstNumber = 0;
					int.TryParse(tokens[0], out firstNumber);
					if (hrsExists) // '5h 15m' OR '5h'
					{
						hours = firstNumber;
						if (tokens.Length > 1)
						{
							int.TryParse(tokens[1], out mins);
						}
					}
					else // '15m'
					{
						mins = firstNumber;
					}
				}
			}
			return (hours * 60) + mins;
		}
	}
}
