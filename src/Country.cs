/*
 * Loads a list of country names with airport counts. It reads a cached copy from disk when one
 * exists, and otherwise downloads the list and saves it to the cache folder. The parsed list is
 * kept in a static field, so only the first GetAll call touches the file or network, and later
 * calls return that same list whatever folder they pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Cache;

namespace Elvevik
{
	internal class Country
	{
		private const string CountryListContentFilename = "clist.dat";
		private static List<Country> _countries;

		public Country(string name, int airportCount)
		{
			this.Name = name;
			this.AirportCount = airportCount;
		}

		public string Name { get; private set; }
		public int AirportCount { get; private set; }

		/// <summary>
		/// A null or empty cacheFolder skips both the cache read and the save, so in that case the
		/// first call always downloads.
		/// </summary>
		internal static IEnumerable<Country> GetAll(string cacheFolder)
		{
			if (_countries == null)
			{
				string cachedListFile = null;
				string data = null;

				// check for cached copy
				if (!string.IsNullOrEmpty(cacheFolder))
				{
					cachedListFile = Path.Combine(cacheFolder, CountryListContentFilename);
					if (File.Exists(cachedListFile))
					{
						data = File.ReadAllText(cachedListFile);
					}
				}

				// download copy to cache folder
				if (data == null)
				{
					var request = (HttpWebRequest)WebRequest.Create("http://www.flightdata-host.example/elvevik/data/_countries.dat");
					// Bypassing HTTP caches makes the request go to the server, which leaves the
					// local file as the only cache.
					request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
					request.AllowAutoRedirect = true;
					request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.96 Safari/537.36";
					using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
					using (var reader = new StreamReader(response.GetResponseStream()))
					{
						data = reader.ReadToEnd();

						// save the file fresh
						if (cachedListFile != null)
						{
							File.WriteAllText(cachedListFile, data);
						}
					}
				}

				var countries = new List<Country>();
				// Lines are split on CRLF only. A line is kept when exactly one backslash
				// separates the name from an integer count, so a name, a backslash and 12 gives
				// AirportCount 12. Lines with no backslash, extra backslashes or a non-integer
				// count are skipped.
				string[] lines = data.Split(new[] { "\r\n" }, StringSplitOptions.None);
				foreach(string line in lines)
				{
					string[] parts = line.Split(new[] { "\\" }, StringSplitOptions.None);
					if (parts.Length != 2)
					{
						continue;
					}

					string name = parts[0];
					string countString = parts[1];
					int count = 0;
					if (!int.TryParse(countString, out count))
					{
						continue;
					}

					countries.Add(new Country(name, count));
				}
				_countries = countries;
			}

			return _countries;
		}
	}
}
