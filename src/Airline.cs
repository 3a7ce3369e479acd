/*
 * Loads the airline list once per process and keeps it in a static list. The list comes from a
 * cache file in the given folder if one exists; otherwise it is downloaded and saved there. Each
 * line holds backslash-separated fields: name, ICAO code, IATA code and logo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Elvevik
{
	class Airline
	{
		/// <summary>
		/// Null until the first GetAll call. After that, every call returns this same list and
		/// ignores cacheFolder.
		/// </summary>
		private static List<Airline> _airlines;
		private const string AirlineListContentFilename = "alist.dat";

		public Airline(string name, string icao, string iata, string logo)
		{
			Name = name;
			// Upper-cased once with the invariant culture, so the result does not depend on the
			// device locale.
			NameUpcased = name.ToUpperInvariant();
			IcaoCode = icao;
			IataCode = iata;
			Logo = logo;
		}

		public string Name
		{
			get;
			private set;
		}

		public string NameUpcased
		{
			get;
			private set;
		}

		/// <summary>
		/// Returns the IATA code, or the ICAO code when the IATA code is null or empty.
		/// </summary>
		public string Code
		{
			get
			{
				if (!string.IsNullOrEmpty(IataCode))
				{
					return IataCode;
				}
				return IcaoCode;
			}
		}

		public string IcaoCode
		{
			get;
			private set;
		}

		public string IataCode
		{
			get;
			private set;
		}

		public string Logo
		{
			get;
			private set;
		}

		internal static IEnumerable<Airline> GetAll(string cacheFolder)
		{
			if (_airlines == null)
			{
				string cachedContentFilename = null;
				string content = null;

				if (!string.IsNullOrEmpty(cacheFolder))
				{
					cachedContentFilename = Path.Combine(cacheFolder, AirlineListContentFilename);
					if (File.Exists(cachedContentFilename))
					{
						content = File.ReadAllText(cachedContentFilename);
					}
				}

				if (content == null)
				{
					var request = (HttpWebRequest)WebRequest.Create("http://www.airdata.example/elvevik/data/_airlines.dat");
					// BypassCache keeps the download from being served from an HTTP cache.
					request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);
					request.AllowAutoRedirect = true;
					request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.96 Safari/537.36";
					using (var response = (HttpWebResponse)request.GetResponse())
					{
						using (var reader = new StreamReader(response.GetResponseStream()))
						{
							content = reader.ReadToEnd();

							if (cachedContentFilename != null)
							{
								File.WriteAllText(cachedContentFilename, content);
							}
						}
					}
				}

				var airlines = new List<Airline>();

				// Lines are split only on "\r\n".
				var lines = content.Split(new string[] { "\r\n" }, StringSplitOptions.None);
				foreach (var line in lines)
				{
					var fields = line.Split(new string[] { "\\" }, StringSplitOptions.None);
					// Lines with fewer than four fields, such as a blank trailing line, are
					// skipped, and any extra fields are ignored. For example,
					// "Name\ABC\AB\logo.png" gives name "Name", ICAO "ABC", IATA "AB" and logo
					// "logo.png".
					if (fields.Length >= 4)
					{
						var name = fields[0];
						var icao = fields[1];
						var iata = fields[2];
						var logo = fields[3];

						airlines.Add(new Airline(name, icao, iata, logo));
					}
				}
				_airlines = airlines;
			}
			return _airlines;
		}
	}
}
