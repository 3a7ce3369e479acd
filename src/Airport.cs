/*
 * Describes an airport by name, city, country and code. It is built from a search-result string or
 * read from a binary record that starts with a signature and a version. The deletion flags are not
 * stored in that record.
 */
using System;
using System.IO;
using System.Linq;
using Elvevik.Utility;

namespace Elvevik
{
	class Airport
	{
		private const string Signature = "fa";
		private const int Version = 1;

		public Airport(Airport airport, string country)
		{
			Name = airport.Name;
			Code = airport.Code;
			City = airport.City;
			Country = country;
		}

		public Airport(string name, string city, string code)
		{
			Name = name;
			Code = code;
			City = city;
		}

		public Airport(string name, string city, string country, string code)
		{
			Name = name;
			City = city;
			Country = country;
			Code = code;
		}

		public string Name
		{
			get;
			private set;
		}

		public string City
		{
			get;
			private set;
		}

		public string Country
		{
			get;
			private set;
		}

		public string Code
		{
			get;
			private set;
		}

		public bool AllowDeletion
		{
			get;
			set;
		}

		public bool SelectedForDeletion
		{
			get;
			set;
		}

		/// <summary>
		/// Expects a leading token, then a space, the code, a space, the city up to a comma, the
		/// country up to " - ", and the name as the rest of the text. Returns null if that pattern
		/// does not match.
		/// </summary>
		public static Airport ParseSearchResult(string searchResult)
		{
			var sp = new StringParser(searchResult);

			string airportCode = null;
			string cityName = null;
			string countryName = null;
			string airportName = null;

			if (sp.skipToEndOf(" ") && sp.extractTo(" ", ref airportCode) &&
			   sp.extractTo(",", ref cityName) && sp.extractTo(" - ", ref countryName))
			{
				sp.extractToEnd(ref airportName);
				countryName = countryName.Trim();
				// Countries are normalised: a value starting with "UK " becomes UK and one ending
				// in " Canada" becomes Canada. Any other value with no lowercase letters, other
				// than UK or UAE, becomes USA, so "IL" gives "USA".
				if (countryName.StartsWith("UK "))
				{
					countryName = "UK";
				}
				else if (countryName.EndsWith(" Canada"))
				{
					countryName = "Canada";
				}
				else if (countryName != "UK" && countryName != "UAE" && !countryName.Any(p => char.IsLower(p)))
				{
					countryName = "USA";
				}
				// The outer constructor adds the country, which the three-argument constructor
				// leaves unset.
				return new Airport(new Airport(airportName.Trim(), cityName.Trim(), airportCode.Trim()), countryName);
			}
			return null;
		}

		/// <summary>
		/// Copies name, code, city and country. The deletion flags in the copy start as false.
		/// </summary>
		public Airport Clone()
		{
			return new Airport(this, Country);
		}

		public static Airport Read(BinaryReader br)
		{
			try
			{
				if (!br.ReadString().Equals(Signature))
				{
					throw new Exception("An invalid airport signature was detected.");
				}
				if (br.ReadInt32() > Version)
				{
					throw new Exception("An unsupported airport version was detected.");
				}
				// Read in the same order as Write, with the country set afterward through the
				// initializer.
				var name = br.ReadString();
				var city = br.ReadString();
				var country = br.ReadString();
				var code = br.ReadString();
				return new Airport(name, city, code)
				{
					Country = country
				};
			}
			catch (Exception ex)
			{
				throw new Exception("An error occured reading an airport.", ex);
			}
		}

		public void Write(BinaryWriter bw)
		{
			try
			{
				bw.Write(Signature);
				bw.Write(Version);
				bw.Write(Name);
				bw.Write(City);
				bw.Write(Country);
				bw.Write(Code);
			}
			catch (Exception ex)
			{
				throw new Exception($"An error occured writing the airport \"{Name}\".", ex);
			}
		}
	}
}
