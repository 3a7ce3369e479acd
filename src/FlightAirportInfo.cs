/*
 * Holds the airport side of a flight: its code, name, location, gate, terminal, baggage and time
 * zone name. It is built either from a JSON token or from a binary record. Write and Read form a
 * pair made of a signature and version followed by eight strings, and that order must match in
 * both methods. Nulls are written as empty strings, so a round trip turns null fields into empty
 * ones.
 */
using System;
using System.IO;
using Elvevik.Utility;
using Newtonsoft.Json.Linq;

namespace Elvevik
{
	internal class FlightAirportInfo
	{
		private const string Signature = "fai";
		/// <summary>
		/// Read rejects records whose version is higher than this value.
		/// </summary>
		private const int Version = 1;

		public FlightAirportInfo() { }

		public FlightAirportInfo(string code, string name, string city, string country, string gate, string terminal, string baggage, string timezoneName)
		{
			Code = code;
			Name = name;
			City = city;
			Country = country;
			Gate = gate;
			Terminal = terminal;
			Baggage = baggage;
			TimezoneName = timezoneName;
		}

		public string Code { get; private set; }
		public string Name { get; private set; }
		public string City { get; private set; }
		public string Country { get; private set; }
		public string Gate { get; private set; }
		public string Terminal { get; private set; }
		public string Baggage { get; private set; }
		public string TimezoneName { get; private set; }

		/// <summary>
		/// A token without fsCode or name, or any exception, yields an empty instance with all
		/// properties null rather than null itself. City and country may still be null in a filled
		/// result. Terminal, gate and baggage start null and the time zone name starts empty.
		/// </summary>
		public static FlightAirportInfo FromToken(JToken token, string originalTerminal, string originalGate, string originalBaggage)
		{
			try
			{
				string code = JsonHelper.GetProperty(token, "fsCode");
				if (code == null) return new FlightAirportInfo();

				string name = JsonHelper.GetProperty(token, "name");
				if (name == null) return new FlightAirportInfo();

				string city = JsonHelper.GetProperty(token, "city");
				string country = JsonHelper.GetProperty(token, "countryCode");

				if (name == null) return new FlightAirportInfo();

				string timezoneName = string.Empty;

				return new FlightAirportInfo
				{
					Code = code,
					City = city,
					Name = name,
					Country = country,
					Terminal = null,
					Gate = null,
					Baggage = null,
					TimezoneName = timezoneName
				};
			}
			catch (Exception)
			{
				return new FlightAirportInfo();
			}
		}

		public void UpdateTerminalAndGate(string terminal, string gate)
		{
			// A null or empty argument leaves the current value in place, so a partial update
			// never clears a known terminal or gate.
			if (!string.IsNullOrEmpty(terminal)) this.Terminal = terminal;
			if (!string.IsNullOrEmpty(gate)) this.Gate = gate;
		}

		public static FlightAirportInfo Read(BinaryReader br)
		{
			try
				{
					// check the signature
					if (!br.ReadString().Equals(Signature)) throw new Exception("An invalid airport information signature was detected.");

					// check the version
					if (br.ReadInt32() > Version) throw new Exception("An unsupported airport information version was detected.");

					// fill in the library item
					var item = new FlightAirportInfo
					{
						Code = br.ReadString(),
						Name = br.ReadString(),
						City = br.ReadString(),
						Country = br.ReadString(),
						Terminal = br.ReadString(),
						Gate = br.ReadString(),
						Baggage = br.ReadString(),
						TimezoneName = br.ReadString()
					};

					return item;
				}
			catch (Exception ex)
			{
				throw new Exception("An error occured reading the airport information.", ex);
			}
		}

		public void Write(BinaryWriter bw)
		{
			try
			{
				// write the signature and version
				bw.Write(Signature);
				bw.Write(Version);

				// write the airport information
				bw.Write(Code == null ? string.Empty : Code);
				bw.Write(Name == null ? string.Empty : Name);
				bw.Write(City == null ? string.Empty : City);
				bw.Write(Country == null ? string.Empty : Country);
				bw.Write(Terminal == null ? string.Empty : Terminal);
				bw.Write(Gate == null ? string.Empty : Gate);
				bw.Write(Baggage == null ? string.Empty : Baggage);
				bw.Write(TimezoneName == null ? string.Empty : TimezoneName);
			}
			catch (Exception ex)
			{
				throw new Exception(string.Format("An error occured writing the airport information for \"{0}\".", Code), ex);
			}
		}

		/// <summary>
		/// MemberwiseClone copies the eight string references, and strings cannot be changed in
		/// place, so UpdateTerminalAndGate on a clone leaves the original unchanged.
		/// </summary>
		public FlightAirportInfo Clone() { return (FlightAirportInfo)this.MemberwiseClone(); }
	}
}
