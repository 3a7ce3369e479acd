/*
 * Holds one aircraft's registration record, built either by scanning an HTML profile page with
 * StringParser or by reading a gzip-compressed binary record. FromHtml takes most fields from
 * title/value span pairs through GetKeyStringValue. That helper rewinds the parser before every
 * lookup, so the lookups can run in any order. Write and Read must stay in step: after a signature
 * string and a version number, both handle the fields in the same fixed order. ToFile and FromFile
 * wrap that format in a GZip stream.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using Elvevik.Utility;

namespace Elvevik
{
	class AircraftInfo
	{
		/// <summary>
		/// Write puts this first, and Read rejects a record that starts with any other string.
		/// </summary>
		private const string Signature = "faci";
		/// <summary>
		/// Read accepts any stored version up to this one, so records from older versions still
		/// load while newer ones are refused.
		/// </summary>
		private const int Version = 1;

		/// <summary>
		/// Private, so instances come only from FromHtml, Read or Clone.
		/// </summary>
		private AircraftInfo()
		{
		}

		public string RegNumber
		{
			get;
			private set;
		}

		public string Airline
		{
			get;
			private set;
		}

		public string LongName
		{
			get;
			private set;
		}

		public string ModelNumber
		{
			get;
			private set;
		}

		public string Series
		{
			get;
			private set;
		}

		public int JetEngines
		{
			get;
			private set;
		}

		public DateTime DateRegistered
		{
			get;
			private set;
		}

		public DateTime DateRolledOut
		{
			get;
			private set;
		}

		public DateTime DateDelivered
		{
			get;
			private set;
		}

		public DateTime DateFirstFlight
		{
			get;
			private set;
		}

		public string ConstructionNumber
		{
			get;
			private set;
		}

		public string Age
		{
			get;
			private set;
		}

		public string AdsHex
		{
			get;
			private set;
		}

		public string ImgAirlineCode
		{
			get;
			private set;
		}

		public string ImgAircraftType
		{
			get;
			private set;
		}

		/// <summary>
		/// If the "&lt;h1&gt;" heading or "(tailNumber)" is not found, an instance with every field
		/// unset is returned. Otherwise, fields missing from the page stay null for strings, 0 for
		/// JetEngines and DateTime.MinValue for dates.
		/// </summary>
		public static AircraftInfo FromHtml(string html, string tailNumber)
		{
			// Fix HTML encoding issue...
			html = html.Replace("&amp;", "&");

			var ai = new AircraftInfo();

			string value = null;
			var sp = new StringParser(html);

			// For a heading "Some Name (ABC)" with tailNumber "ABC", the text before "(ABC)" is
			// trimmed to give LongName "Some Name".
			if (!sp.skipToEndOf("<h1>") || !sp.extractTo($"({tailNumber})", ref value))
			{
				return new AircraftInfo();
			}
			ai.LongName = value.Trim();
			ai.Age = GetKeyStringValue(sp, "Age");
			ai.ModelNumber = GetKeyStringValue(sp, "Model");
			ai.ConstructionNumber = GetKeyStringValue(sp, "Construction No.");
			ai.Series = GetKeyStringValue(sp, "Series");
			ai.AdsHex = GetKeyStringValue(sp, "ADSHEX");

			// The engine count sits in a cell with different markup, so the search restarts from
			// the top. The span tags left inside the cell text are stripped before parsing.
			sp.resetPosition();
			// When the engines cell is missing, value still holds the long name from the
			// heading, which fails TryParse, so JetEngines stays 0.
			if (sp.skipToEndOf("engines </span>") && sp.extractTo("</td>", ref value))
			{
				value = value.Replace("<span class=\"value\">", string.Empty).
							               Replace("</span>", string.Empty).Trim();
			}
			int eng = 0;
			if (int.TryParse(value, out eng))
			{
				ai.JetEngines = eng;
			}

			// The airline cell holds markup, and the name is taken from the first title="..."
			// attribute inside it. If no such attribute is found, Airline stays null.
			value = GetKeyStringValue(sp, "Airline name");
			var spAirlineName = new StringParser(value);
			if (spAirlineName.skipToEndOf("title=\"") && spAirlineName.extractTo("\"", ref value))
			{
				ai.Airline = value;
			}

			ai.DateRegistered = GetKeyDateTimeValue(sp, "Registered");
			ai.DateDelivered = GetKeyDateTimeValue(sp, "Delivered");
			ai.DateRolledOut = GetKeyDateTimeValue(sp, "Rollout");
			ai.DateFirstFlight = GetKeyDateTimeValue(sp, "First flight");

			string airlineCode = null;
			string acType = null;

			sp.resetPosition();
			// For a link containing "getImage.php?airlineCode=XY&aircraftType=B738&", the codes
			// become "XY" and "B738". If either marker is missing, both image codes stay null.
			if (sp.skipToEndOf("getImage.php?airlineCode=") && sp.extractTo("&aircraftType=", ref airlineCode) && sp.extractTo("&", ref acType))
			{
				ai.ImgAirlineCode = airlineCode;
				ai.ImgAircraftType = acType;
			}

			ai.RegNumber = tailNumber;

			return ai;
		}

		/// <summary>
		/// FileMode.Open throws when the file does not exist. A bad signature or version surfaces
		/// as the wrapped exception from Read.
		/// </summary>
		public static AircraftInfo FromFile(string filename)
		{
			using (var fs = new FileStream(filename, FileMode.Open))
			{
				using (var gzs = new GZipStream(fs, CompressionMode.Decompress))
				{
					using (var br = new BinaryReader(gzs))
					{
						return Read(br);
					}
				}
			}
		}

		/// <summary>
		/// FileMode.Create replaces any existing file. Any failure is rethrown with the original
		/// exception kept as the inner exception.
		/// </summary>
		public void ToFile(string filename)
		{
			try
			{
				using (var fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
				{
					using (var gzs = new GZipStream(fs, CompressionMode.Compress))
					{
						using (var bw = new BinaryWriter(gzs))
						{
							Write(bw);
							bw.Close();
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("An error occured writing the aircraft information.", ex);
			}
		}

		/// <summary>
		/// Dates are stored as tick counts. Strings that were null when written come back as empty
		/// strings, not null.
		/// </summary>
		public static AircraftInfo Read(BinaryReader br)
		{
			try
			{
				if (!br.ReadString().Equals(Signature))
				{
					throw new Exception("An invalid aircraft information signature was detected.");
				}
				if (br.ReadInt32() > Version)
				{
					throw new Exception("An unsupported aircraft information version was detected.");
				}
				return new AircraftInfo
				{
					RegNumber = br.ReadString(),
					Airline = br.ReadString(),
					LongName = br.ReadString(),
					ModelNumber = br.ReadString(),
					Series = br.ReadString(),
					JetEngines = br.ReadInt32(),
					DateRegistered = new DateTime(br.ReadInt64()),
					DateRolledOut = new DateTime(br.ReadInt64()),
					DateDelivered = new DateTime(br.ReadInt64()),
					DateFirstFlight = new DateTime(br.ReadInt64()),
					ConstructionNumber = br.ReadString(),
					Age = br.ReadString(),
					AdsHex = br.ReadString(),
					ImgAirlineCode = br.ReadString(),
					ImgAircraftType = br.ReadString()
				};
			}
			catch (Exception ex)
			{
				throw new Exception("An error occured reading an aircraft information.", ex);
			}
		}

		/// <summary>
		/// Null strings are written as empty strings, because BinaryWriter throws on a null string.
		/// </summary>
		public void Write(BinaryWriter bw)
		{
			try
			{
				bw.Write(Signature);
				bw.Write(Version);
				bw.Write(RegNumber == null ? string.Empty : RegNumber);
				bw.Write(Airline == null ? string.Empty : Airline);
				bw.Write(LongName == null ? string.Empty : LongName);
				bw.Write(ModelNumber == null ? string.Empty : ModelNumber);
				bw.Write(Series == null ? string.Empty : Series);
				bw.Write(JetEngines);
				bw.Write(DateRegistered.Ticks);
				bw.Write(DateRolledOut.Ticks);
				bw.Write(DateDelivered.Ticks);
				bw.Write(DateFirstFlight.Ticks);
				bw.Write(ConstructionNumber == null ? string.Empty : ConstructionNumber);
				bw.Write(Age == null ? string.Empty : Age);
				bw.Write(AdsHex == null ? string.Empty : AdsHex);
				bw.Write(ImgAirlineCode == null ? string.Empty : ImgAirlineCode);
				bw.Write(ImgAircraftType == null ? string.Empty : ImgAircraftType);
			}
			catch (Exception ex)
			{
				throw new Exception("An error occured writing an aircraft information.", ex);
			}
		}

		/// <summary>
		/// A shallow copy is enough, because every property is a string, an int or a DateTime.
		/// </summary>
		public AircraftInfo Clone()
		{
			return (AircraftInfo)this.MemberwiseClone();
		}

		/// <summary>
		/// Finds the first title span whose text is exactly the key, then the next value span after
		/// it, and returns that value trimmed. Returns null if any marker is missing.
		/// </summary>
		private static string GetKeyStringValue(StringParser sp, string key)
		{
			sp.resetPosition();
			string val = null;
			if (sp.skipToEndOf($"<span class=\"title\">{key}</span>") && sp.skipToEndOf("<span class=\"value\">") && sp.extractTo("</span>", ref val))
			{
				return val.Trim();
			}
			return null;
		}

		/// <summary>
		/// Expects a day-month-two-digit-year value, and "-20" is inserted after the last dash:
		/// "04-03-19" becomes "04-03-2019". If the result lies after the current year, 100 years
		/// are taken off, so "15-06-98" first parses as 2098 and then becomes 1998. Anything that
		/// does not parse returns DateTime.MinValue.
		/// </summary>
		private static DateTime GetKeyDateTimeValue(StringParser sp, string key)
		{
			var value = GetKeyStringValue(sp, key);
			if (!string.IsNullOrEmpty(value))
			{
				var sepIdx = value.LastIndexOf("-");
				if (sepIdx != -1)
				{
					value = value.Substring(0, sepIdx) + "-20" +
						    value.Substring(sepIdx + 1, value.Length - sepIdx - 1);

					if (DateTime.TryParseExact(value, "dd-MM-yyyy", CultureInfo.InvariantCulture,
											   DateTimeStyles.None, out DateTime val))
					{
						if (val.Year > DateTime.Now.Year)
						{
							val = new DateTime(val.Year - 100, val.Month, val.Day).Date;
						}
						return val;
					}
				}
			}
			return DateTime.MinValue;
		}
	}
}
