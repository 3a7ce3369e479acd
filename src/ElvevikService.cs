/*
 * Runs flight, airport, airline and aircraft lookups in the background and reports each result
 * through an event. Each public method starts a BackgroundWorker whose DoWork fetches from a web
 * endpoint or the cache folder and packs either the result or the error text and exception type
 * into an ElvevikServiceResponse. Its RunWorkerCompleted handler then raises the matching
 * ...Completed event. Except in Pause, exceptions inside DoWork are caught and become failed
 * responses. Downloaded airport lists, ratings, images, logos and aircraft data are written to the
 * cache folder and read back on later calls. A flight refresh goes through
 * PrivateGetUpdatedFlightInfo, which resolves the carrier code with FixUpCode and the flight id
 * with GetFlightId, then adds travel parameters, tail number, aircraft info and terminals; static
 * fields shared by all instances remember recent refreshes.
 */
using System;
using System.Net;
using System.Net.Cache;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Globalization;
using Android.Graphics;
using System.Reflection;
using Elvevik.Utility;
using Newtonsoft.Json.Linq;

namespace Elvevik {
	/// <summary>
	/// Flight service class.
	/// 
	/// NOTES:
	/// 
	/// All operations are done in the background.
	/// The completed event returns on the UI thread.
	/// 
	/// </summary>
	partial class ElvevikService: IElvevikService {
		static Dictionary<string, AirportRating> _airportRatings = new Dictionary<string, AirportRating>();

		/// <summary>
		/// Cache file name patterns. string.Format fills {0} and {1} after Path.Combine has joined
		/// the pattern to the cache folder, so country Norway gives alist_Norway.dat inside that
		/// folder. Files never expire: once a file exists it is read instead of downloading.
		/// </summary>
		const string AirportListContentFilename = "alist_{0}.dat";
		const string AirportRatingContentFilename = "rating_{0}.dat";
		const string AirportImageFilename = "image_{0}.img";
		const string AirlineLogoFilename = "logo_{0}";
		const string AircraftInfoFilename = "ai_{0}.dat";
		/// <summary>
		/// Filled with the airline code and then the aircraft type, so SK and A320 give
		/// ai_SK_A320.img. It shares the ai_ prefix with the aircraft info files but not their
		/// extension.
		/// </summary>
		const string AircraftImageFilename = "ai_{0}_{1}.img";

		/// <summary>
		/// Each event is raised from its worker's RunWorkerCompleted handler with the response
		/// built in DoWork. When an event has no subscriber, its method still does all its work and
		/// the result is dropped.
		/// </summary>
		public event EventHandler<ElvevikServiceResponse<int>> OnPauseCompleted;
		public event EventHandler<ElvevikServiceResponse<Database>> OpenDatabaseCompleted;
		public event EventHandler<ElvevikServiceResponse<List<Country>>> GetCountriesCompleted;
		public event EventHandler<ElvevikServiceResponse<List<Airport>>> GetAirportsCompleted;
		public event EventHandler<ElvevikServiceResponse<AirportInfo>> GetAirportInfoCompleted;
		public event EventHandler<ElvevikServiceResponse<AirportRating>> GetAirportRatingCompleted;
		public event EventHandler<ElvevikServiceResponse<byte[]>> GetAirportImageCompleted;
		public event EventHandler<ElvevikServiceResponse<byte[]>> GetAirlineLogoCompleted;
		public event EventHandler<ElvevikServiceResponse<FlightInfo>> GetFlightUpdatedInfoCompleted;
		public event EventHandler<ElvevikServiceResponse<List<FlightInfo>>> GetFlightUpdatedInfosCompleted;
		public event EventHandler<ElvevikServiceResponse<List<Airport>>> FindAirportsCompleted;
		public event EventHandler<ElvevikServiceResponse<List<Airline>>> FindAirlinesCompleted;
		public event EventHandler<ElvevikServiceResponse<List<AirportFlight>>> FindFlightsByNumberCompleted;
		public event EventHandler<ElvevikServiceResponse<List<AirportFlight>>> FindFlightsByLocationAndDateCompleted;
		public event EventHandler<ElvevikServiceResponse<AircraftInfo>> GetAircraftInfoCompleted;
		public event EventHandler<ElvevikServiceResponse<byte[]>> GetAircraftImageCompleted;

		/// <summary>
		/// When null or empty, every cache-backed lookup here skips both the disk and the download.
		/// </summary>
		string _cacheFolder = null;

		public ElvevikService(string cacheFolder) {
			_cacheFolder = cacheFolder;
		}

		/// <summary>
		/// Used as the error text in place of the exception message whenever NetworkHelper reports
		/// no connection.
		/// </summary>
		public static string NoInternet {
			get { return "No internet connection detected."; }
		}

		// RUN METHODS ASYNC

		public void Pause(int mSecToPause, int userData) {
			// Sleeps on the worker thread, then hands userData back unchanged in Result, so a
			// caller can get a delayed callback through OnPauseCompleted.
			var bw = new BackgroundWorker();

			bw.DoWork += (sender, e) => {
				var response = new ElvevikServiceResponse<int>();
				Thread.Sleep(mSecToPause);
				response.Result = userData;
				e.Result = response;
			};

			bw.RunWorkerCompleted += (sender, e) => {
				if (OnPauseCompleted != null)
					OnPauseCompleted(this, (ElvevikServiceResponse<int>)e.Result);
			};

			bw.RunWorkerAsync();
		}

		public void OpenDatabase(string filename) {
			var bw = new BackgroundWorker();

			bw.DoWork += (sender, e) => {
				var response = new ElvevikServiceResponse<Database>();

				// A missing file is created first so that Database.Open always gets an existing
				// file. No network is involved, so the raw exception message is reported.
				try {
					if (!File.Exists(filename))
						Database.Create(filename);

					var result = Database.Open(filename);
					response.Result = result;
				}
				catch (Exception ex) {
					response.Success = false;
					response.Error = ex.Message;
					response.ErrorType = ex.GetType().ToString();
				}

				e.Result = response;
			};

			bw.RunWorkerCompleted += (sender, e) => {
				if (OpenDatabaseCompleted != null)
					OpenDatabaseCompleted(this, (ElvevikServiceResponse<Database>)e.Result);
			};

			bw.RunWorkerAsync();
		}

		public void GetCountries() {
			var bw = new BackgroundWorker();

			bw.DoWork += (sender, e) => {
				var response = new ElvevikServiceResponse<List<Country>>();

				try {
					var result = Country.GetAll(_cacheFolder).ToList();
					response.Result = result;
				}
				catch (Exception ex) {
					response.Success = false;
					// ErrorType still names the thrown exception even when Error is swapped for
					// NoInternet; the same pattern repeats in most methods below.
					response.Error = NetworkHelper.IsConnectedToInternet() ? ex.Message : NoInternet;
					response.ErrorType = ex.GetType().ToString();
				}

				e.Result = response;
			};

			bw.RunWorkerCompleted += (sender, e) => {
				if (GetCountriesCompleted != null)
					GetCountriesCompleted(this, (ElvevikServiceResponse<List<Country>>)e.Result);
			};

			bw.RunWorkerAsync();
		}

		public void GetAirports(string country) {
			var bw = new BackgroundWorker();

			bw.DoWork += (sender, e) => {
				var response = new ElvevikServiceResponse<List<Airport>>();

				try {
					string content = null;

					// The list is read or downloaded only when there is a cache folder. Without
					// one, content stays null and the response ends as a failure through the catch
					// below.
					if (!string.IsNullOrEmpty(_cacheFolder)) {
						var filename = string.Format(Path.Combine(_cacheFolder, AirportListContentFilename), country);

						if (File.Exists(filename))
							content = File.ReadAllText(filename);
						else {
							// Spaces in the country name become %20, so United Kingdom fetches
							// United%20Kingdom.dat, while the cache file name keeps the raw name.
							var webRequest = System.Net.HttpWebRequest.Create(string.Format("http://www.flightdata.example/elvevik/data/{0}.dat", country).Replace(" ", "%20"));
							webRequest.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
							((HttpWebRequest)webRequest).AllowAutoRedirect = true;
							((HttpWebRequest)webRequest).UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.96 Safari/537.36";

							using (var webResponse = (HttpWebResponse)webRequest.GetResponse()) {
								using (var rdr = new StreamReader(webResponse.GetResponseStream())) {
									content = rdr.ReadToEnd();
									// The downloaded text is saved verbatim, so the next call for
									// this country reads it from disk.
									File.WriteAllText(filename, content);
								}
							}
						}
					}

					var result = new List<Airport>();

					// Lines are split on CRLF only. Each line must hold exactly three
					// backslash-separated fields, code\name\city, such as OSL\Oslo
					// Gardermoen\Oslo; blank or malformed lines are skipped. The Airport
					// constructor takes name, city and code in that order.
					var lines = content.Split(new string[] { "\r\n" }, StringSplitOptions.None);
					foreach (var line in lines) {
						var parts = line.Split(new [] { "\\" }, StringSplitOptions.None);
						if (parts.Length == 3) {
							var code = parts[0];
							var name = parts[1];
							var city = parts[2];
							result.Add(new Airport(name, city, code));
						}
					}

					response.Result = result;
				}
				catch (Exception ex) {
					response.Success = false;
					response.Error = NetworkHelper.IsConnectedToInternet() ? ex.Message : NoInternet;
					response.ErrorType = ex.GetType().ToString();
				}

				e.Result = response;
			};

			bw.RunWorkerCompleted += (sender, e) => {
				if (GetAirportsCompleted != null)
					GetAirportsCompleted(this, (ElvevikServiceResponse<List<Airport>>)e.Result);
			};

			bw.RunWorkerAsync();
		}

		public void GetAirportInfo(Airport airport, int page) {
			var bw = new BackgroundWorker();

			bw.DoWork += (sender, e) => {
				var response = new ElvevikServiceResponse<AirportInfo>();

				try {
					// Requests schedule page number page with up to 100 entries, stamped with the
					// current UTC time in Unix seconds.
					var req = WebRequest.Create(string.Format("https://api.flightradar24.com/common/v1/airport.json?code={0}", airport.Code) +
					  "&plugin[]=&plugin-setting[schedule][mode]=&plugin-setting[schedule][timestamp]=" +
					  string.Format("{0}&page={1}&limit=100&token=", DateTimeHelper.UnixTimeFromDateTime(DateTime.UtcNow), page));
					req.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
					((HttpWebRequest)req).AllowAutoRedirect = true;
					((HttpWebRequest)req).UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.96 Safari/537.36";
					((HttpWebRequest)req).Referer = string.Format("https://www.flightradar24.com/data/airports/{0}", airport.Code);
					((HttpWebRequest)req).Headers.Add("Origin", "https://www.flightradar24.com");
					((HttpWebRequest)req).Host = "api.flightradar24.com";

					var airlinesKey = "\"airlines\"";
					// The body is read in chunks of 102,400 chars. Reading stops at the end of the
					// stream or after the first chunk that contains the quoted airlines key, so
					// FromJson gets only the text up to that chunk.
					var count = 1024 * 100;
					var buffer = new char[count];
					var charsRead = 0;
					var sb = new StringBuilder(string.Empty);

					// Times the request from before GetResponse to the end of reading; the
					// milliseconds are passed on to AirportInfo.FromJson.
					var stopwatch = new Stopwatch();
					stopwatch.Start();

					using (var webResponse = (HttpWebResponse)req.GetResponse()) {
						using (var rdr = new StreamReader(webResponse.GetResponseStream())) {
							string chunk = null;
							bool keepReading;

							do {
								var n = rdr.Read(buffer, 0, count);
								if (n > 0) {
									charsRead += n;
									chunk = new string(buffer, 0, n);
									sb.Append(chunk);
								}

								// If the first Read returns 0, chunk is still null, but n > 0
								// short-circuits, so Contains is never called on it.
								keepReading = n > 0 && !chunk.Contains(airlinesKey);
							} while (keepReading);
						}
					}

					stopwatch.Stop();

					// Besides the partial text and timing, parsing receives the airport, the full
					// airline list from the cache folder and the page number.
					var result = AirportInfo.FromJson(sb.ToString(), stopwatch.ElapsedMilliseconds, airport, Airline.GetAll(_cacheFolder), page);

					response.Result = result;
				}
				catch (Exception ex) {
					response.Success = false;
					response.Error = NetworkHelper.IsConnectedToInternet() ? ex.Message : NoInternet;
					response.ErrorType = ex.GetType().ToString();
				}

				e.Result = response;
			};

			bw.RunWorkerCompleted += (sender, e) => {
				if (GetAirportInfoCompleted != null)
					GetAirportInfoCompleted(this, (ElvevikServiceResponse<AirportInfo>)e.Result);
			};

			bw.RunWorkerAsync();
		}

		public void GetAirportRating(string code) {
			// Upper-casing happens on the calling thread, so a null code throws here rather than
			// coming back as a failed response. It also means OSL and osl share one cache file and
			// URL.
			code = code.ToUpper();

			var bw = new BackgroundWorker();

			bw.DoWork += (sender, e) => {
				var response = new ElvevikServiceResponse<AirportRating>();

				try {
					string content = null;

					if (!string.IsNullOrEmpty(_cacheFolder)) {
						var filename = string.Format(Path.Combine(_cacheFolder, AirportRatingContentFilename), code.ToUpper());

						if (File.Exists(filename))
							content = File.ReadAllText(filename);
						else {
							var webRequest = System.Net.HttpWebRequest.Create(string.Format("https://www.flightradar24.com/data/airports/{0}/reviews", code));
							webRequest.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
							((HttpWebRequest)webRequest).AllowAutoRedirect = true;
							((HttpWebRequest)webRequest).UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.96 Safari/537.36";
							((HttpWebRequest)webRequest).Referer = "https://www.flightradar24.com/data/airports";

							using (var webResponse = (HttpWebResponse)webRequest.GetResponse()) {
								using (var rdr = new StreamReader(webResponse.GetResponseStream())) {
									content = rdr.ReadToEnd();
									File.WriteAllText(filename, content);
								}
							}
						}
					}

					// Whatever HTML was cached or fetched goes to AirportRating.FromHtml; content
					// is still null when there is no cache folder.
					var result = AirportRating.FromHtml(content);

					response.Result = result;
				}
				catch (Exception ex) {
					response.Success = false;
					response.Error = NetworkHelper.IsConnectedToInternet() ? ex.Message : NoInternet;
					response.ErrorType = ex.GetType().ToString();
				}

				e.Result = response;
			};

			bw.RunWorkerCompleted += (sender, e) => {
				if (GetAirportRatingCompleted != null)
					GetAirportRatingCompleted(this, (ElvevikServiceResponse<AirportRating>)e.Result);
			};

			bw.RunWorkerAsync();
		}

		public void GetAirportImage(string code) {
			// As with ratings, a null code throws on the calling thread and the cache name is the
			// upper-cased code.
			code = code.ToUpper();

			var bw = new BackgroundWorker();

			bw.DoWork += (sender, e) => {
				var response = new ElvevikServiceResponse<byte[]>();

				try {
					byte[] result = null;

					if (!string.IsNullOrEmpty(_cacheFolder)) {
						var filename = string.Format(Path.Combine(_cacheFolder, AirportImageFilename), code.ToUpper());

						if (File.Exists(filename))
							result = File.ReadAllBytes(filename);
						else {
							var userAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.96 Safari/537.36";
							var referer = "https://www.flightradar24.com/data/airports";
							string imageUrl = null;

							// The airport page is scraped for the src of the first img tag with
							// exactly the classes img-airport img-responsive, taking the URL up to
							// the next double quote.
							var webRequest = System.Net.HttpWebRequest.Create(string.Format("https://www.flightradar24.com/data/airports/{0}", code));
							webRequest.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
							((HttpWebRequest)webRequest).AllowAutoRedirect = true;
							((HttpWebRequest)webRequest).UserAgent = userAgent;
							((HttpWebRequest)webRequest).Referer = referer;

							using (var webResponse = (HttpWebResponse)webRequest.GetResponse()) {
								using (var rdr = new StreamReader(webResponse.GetResponseStream())) {
									var sp = new StringParser(rdr.ReadToEnd());
									var imageMarker = "<img class=\"img-airport img-responsive\" src=\"";

									if (sp.skipToEndOf(imageMarker)) {
										sp.extractTo("\"", ref imageUrl);
									}
								}
							}

							// If no image URL was found, nothing is cached and Result is null with
							// no error, so the next call scrapes the page again.
							if (!string.IsNullOrEmpty(imageUrl)) {
								using (var bitmap = DownloadBitmapFromUrl(imageUrl))
								using (var fs = new FileStream(filename, FileMode.Create)) {
									// The bitmap is re-encoded as PNG into the cache file, where
									// the quality value has no effect because PNG is lossless. The
									// bytes returned are those of the saved file, not the bytes as
									// downloaded.
									bitmap.Compress(Bitmap.CompressFormat.Png, 100, fs);
								}
								result = File.ReadAllBytes(filename);
							}
						}
					}

					response.Result = result;
				}
				catch (Exception ex) {
					response.Success = false;
					response.Error = NetworkHelper.IsConnectedToInternet() ? ex.Message : NoInternet;
					response.ErrorType = ex.GetType().ToString();
				}

				e.Result = response;
			};

			bw.RunWorkerCompleted += (sender, e) => {
				if (GetAirportImageCompleted != null)
					GetAirportImageCompleted(this, (ElvevikServiceResponse<byte[]>)e.Result);
			};

			bw.RunWorkerAsync();
		}

		public void GetAirlineLogo(string logoUrl) {
			var bw = new BackgroundWorker();

			bw.DoWork += (sender, e) => {
				var response = new ElvevikServiceResponse<byte[]>();

				try {
					byte[] result = null;

					// An empty URL or a missing cache folder gives a successful response with a
					// null Result.
					if (!string.IsNullOrEmpty(logoUrl)) {
						// The cache key is the text after the last slash, so a logo URL ending in
						// /ab.png is cached as logo_AB.PNG. A URL with no slash uses the whole
						// URL, because LastIndexOf returns -1.
						var pos = logoUrl.LastIndexOf("/");
						var code = logoUrl.Substring(pos + 1);

						if (!string.IsNullOrEmpty(_cacheFolder)) {
							var filename = string.Format(Path.Combine(_cacheFolder, AirlineLogoFilename), code.ToUpper());

							if (File.Exists(filename))
								result = File.ReadAllBytes(filename);
							else {
								var userAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.96 Safari/537.36";
								var referer = "https://www.flightradar24.com/data/airlines";

								using (var wc = new WebClient()) {
									wc.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
									wc.Headers.Add(HttpRequestHeader.UserAgent, userAgent);
									wc.Headers.Add(HttpRequestHeader.Referer, referer);
									// DownloadFile writes straight into the cache file, which is
									// then read back as Result.
									wc.DownloadFile(logoUrl, filename);
								}

								result = File.ReadAllBytes(filename);
							}
						}
					}

					response.Result = result;
				}
				catch (Exception ex) {
					response.Success = false;
					response.Error = NetworkHelper.IsConnectedToInternet() ? ex.Message : NoInternet;
					response.ErrorType = ex.GetType().ToString();
				}

				e.Result = response;
			};

			bw.RunWorkerCompleted += (sender, e) => {
				if (GetAirlineLogoCompleted != null)
					GetAirlineLogoCompleted(this, (ElvevikServiceResponse<byte[]>)e.Result);
			};

			bw.RunWorkerAsync();
		}

		/// <summary>
		/// Process-wide memory of the last successful single-flight refresh: the key of code,
		/// number and departure date, and the flight returned for it. LastGetFlightInfosRequest
		/// separately stamps the last batch refresh.
		/// </summary>
		static GetFlightInfoParms GetFlightInfoParms = null;
		static DateTime? LastGetFlightInfosRequest = null;
		static FlightInfo LastFlightInfo = null;
		static readonly object LastFlightInfoLock = new object();

		public void GetFlightUpdatedInfo(FlightInfo flight) {
			var bw = new BackgroundWorker();

			bw.DoWork += (sender, e) => {
				var response = new ElvevikServiceResponse<FlightInfo>();

				try {
					// Checked first so that an offline device fails at once with the NoInternet
					// text.
					if (!NetworkHelper.IsConnectedToInternet())
						throw new Exception(NoInternet);

					// The scheduled time is preferred, then estimated, then actual. If all three
					// are null, depDate.Value throws and the catch below reports it.
					var depDate = flight.DepartureTime.Scheduled ?? flight.DepartureTime.Estimated ?? flight.DepartureTime.Actual;

					// A request for the same code, number and departure date as the last
					// successful one returns the stored LastFlightInfo without any network call.
					// These statics are shared by every instance of the service, so the key and
					// its flight are read and set together under one lock.
					FlightInfo lastFlightInfo = null;
					lock (LastFlightInfoLock) {
						if (GetFlightInfoParms != null &&
							GetFlightInfoParms.IsRecentRequest(flight.Code, flight.FlightNumber, depDate.Value))
							lastFlightInfo = LastFlightInfo;
					}
					if (lastFlightInfo != null) {
						System.Threading.Thread.Sleep(1000); // allow a second to pass to simulate the web work
						response.Result = lastFlightInfo;
					} else {
						Exception exception = null;
						// On failure, exception may still be null; then only the generic sentence
						// is reported.
						var result = PrivateGetUpdatedFlightInfo(_cacheFolder, flight, out exception);

						if (result == null) {
							response.Success = false;
							response.Error = "Sorry, this flight's updated status isn't available.";
							if (exception != null) {
								response.ErrorType = exception.GetType().ToString();
								response.Error += "\n" + ExceptionHelper.GetFullMessage(exception);
							}
						} else {
							lock (LastFlightInfoLock) {
								// The key stores only the date part of the departure time.
								GetFlightInfoParms = new GetFlightInfoParms(flight.Code, flight.FlightNumber, depDate.Value.Date);
								LastFlightInfo = result;
							}
							response.Result = result;
						}
					}
				}
				catch (Exception ex) {
					response.Success = false;
					response.Error = ExceptionHelper.GetFullMessage(ex);
					response.ErrorType = ex.GetType().ToString();

					// An HTTP 404 from any of the requests replaces the detailed message with the
					// plain not-available sentence.
					if (ex is WebException && (((WebException)ex).Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
						response.Error = "Sorry, this flight's updated status isn't available.";
				}

				if (response.Error != null)
					response.Error = response.Error.Trim();

				e.Result = response;
			};

			bw.RunWorkerCompleted += (sender, e) => {
				if (GetFlightUpdatedInfoCompleted != null)
					GetFlightUpdatedInfoCompleted(this, (ElvevikServiceResponse<FlightInfo>)e.Result);
			};

			bw.RunWorkerAsync();
		}

		public void GetFlightUpdatedInfos(IEnumerable<FlightInfo> flights) {
			var bw = new BackgroundWorker();

			bw.DoWork += (sender, e) => {
				var response = new ElvevikServiceResponse<List<FlightInfo>>();

				try {
					if (!NetworkHelper.IsConnectedToInternet())
						throw new Exception(NoInternet);

					var result = new List<FlightInfo>();

					// This is the only way I can verify we are not hammering their database which is designed as a free service only!
					if (LastGetFlightInfosRequest != null && ((DateTime.Now - LastGetFlightInfosRequest.Value).TotalMinutes < 2)) {
						System.Threading.Thread.Sleep(2000); // allow 2 seconds to pass to simulate the web work
					} else {
						// The stamp is taken before any request, so even a batch in which every
						// flight fails blocks further batches for two minutes. Inside that window
						// the call sleeps and returns an empty list as a success.
						LastGetFlightInfosRequest = DateTime.Now;

						Exception exception = null;

						// Flights with no departure time at all are skipped, and each fetch is
						// preceded by a one-second pause. A refresh that returns null is dropped
						// without an error, so the result can be shorter than the input but keeps
						// its order.
						foreach (var flight in flights) {
							var depDate = flight.DepartureTime.Scheduled ?? flight.DepartureTime.Estimated ?? flight.DepartureTime.Actual;
							if (depDate != null) {
								System.Threading.Thread.Sleep(1000);

								var flightInfo = PrivateGetUpdatedFlightInfo(_cacheFolder, flight, out exception);
								if (flightInfo != null)
									result.Add(flightInfo);
							}
						}
					}

					response.Result = result;
				}
				catch (Exception ex) {
					response.Success = false;
					response.Error = ExceptionHelper.GetFullMessage(ex);
					response.ErrorType = ex.GetType().ToString();

					if (ex is WebException && (((WebException)ex).Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
						response.Error = "Unable to get flight status";
				}

				e.Result = response;
			};

			bw.RunWorkerCompleted += (sender, e) => {
				if (GetFlightUpdatedInfosCompleted != null)
					GetFlightUpdatedInfosCompleted(this, (ElvevikServiceResponse<List<FlightInfo>>)e.Result);
			};

			bw.RunWorkerAsync();
		}

		public void FindAirports(string searchString) {
			var bw = new BackgroundWorker();

			bw.DoWork += (sender, e) => {
				var response = new ElvevikServiceResponse<List<Airport>>();

				try {
					// The trimmed, upper-cased text is kept for ranking below. The URL also drops
					// all spaces, so NEW YORK is sent as NEWYORK.
					searchString = searchString.Trim().ToUpper();

					string result = null;

					var req = WebRequest.Create(string.Format("https://www.flightview.com/lib/TypeAhead/?set=3&max=20&sofar={0}", searchString).Replace(" ", string.Empty));
					req.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
					((HttpWebRequest)req).AllowAutoRedirect = true;
					((HttpWebRequest)req).UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.96 Safari/537.36";
					((HttpWebRequest)req).Referer = "http://www.flightview.com/";

					using (var webResponse = (HttpWebResponse)req.GetResponse()) {
						using (var rdr = new StreamReader(webResponse.GetResponseStream())) {
							result = rdr.ReadToEnd();
						}
					}

					var airports = new List<Airport>();
					// The response is split on LF; lines that Airport.ParseSearchResult cannot
					// read come back null and are skipped.
					foreach (var line in result.Split(new string[] { "\n" }, StringSplitOptions.None)) {
						var airport = Airport.ParseSearchResult(line);
						if (airport != null)
							airports.Add(airport);
					}

					response.Result = new List<Airport>();
					// One best match goes first: the first airport whose code or city equals the
					// query, or whose city starts with it. Everything else follows, sorted by
					// code, so for OSL an airport coded OSL leads the list.
					var first = airports.FirstOrDefault(p => searchString == p.Code || searchString == p.City || p.City.StartsWith(searchString));
					if (first != null) {
						response.Result.Add(first);
						airports.Remove(first);
					}
					response.Result.AddRange(airports.OrderBy(p => p.Code));
				}
				catch (Exception ex) {
					response.Success = false;
					response.Error = NetworkHelper.IsConnectedToInternet() ? ex.Message : NoInternet;
					response.ErrorType = ex.GetType().ToString();
				}

				e.Result = response;
			};

			bw.RunWorkerCompleted += (sender, e) => {
				if (FindAirportsCompleted != null)
					FindAirportsCompleted(this, (ElvevikServiceResponse<List<Airport>>)e.Result);
			};

			bw.RunWorkerAsync();
		}

		public void FindAirlines(string searchString) {
			var bw = new BackgroundWorker();

			bw.DoWork += (sender, e) => {
				var response = new ElvevikServiceResponse<List<Airline>>();

				try {
					var all = Airline.GetAll(_cacheFolder);
					var result = new List<Airline>();

					// Ranking is an exact two-letter code match, then names starting with the
					// query, then names containing it. The Contains checks keep each airline only
					// once, since every prefix match is also a substring match. For SK, the
					// airline coded SK comes first, followed by names starting with SK. An empty
					// query matches every name and returns the whole list in its stored order.
					searchString = searchString.Trim().ToUpperInvariant();

					if (searchString.Length == 2) {
						var airline = all.FirstOrDefault(p => p.Code == searchString);
						if (airline != null)
							result.Add(airline);
					}

					foreach (var airline in all.Where(p => p.NameUpcased.StartsWith(searchString))) {
						if (!result.Contains(airline))
							result.Add(airline);
					}

					foreach (var airline in all.Where(p => p.NameUpcased.Contains(searchString))) {
						if (!result.Contains(airline))
							result.Add(airline);
					}

					response.Result = result;
				}
				catch (Exception ex) {
					response.Success = false;
					response.Error = NetworkHelper.IsConnectedToInternet() ? ex.Message : NoInternet;
					response.ErrorType = ex.GetType().ToString();
				}

				e.Result = response;
			};

			bw.RunWorkerCompleted += (sender, e) => {
				if (FindAirlinesCompleted != null)
					FindAirlinesCompleted(this, (ElvevikServiceResponse<List<Airline>>)e.Result);
			};

			bw.RunWorkerAsync();
		}

		public void FindFlightsByNumber(string airlineCode, int flightNumber) {
			var bw = new BackgroundWorker();

			bw.DoWork += (sender, e) => {
				var response = new ElvevikServiceResponse<List<AirportFlight>>();

				try {
					// The query is the airline code and the number run together, so SK and 4035
					// give SK4035; one page of up to 100 results is requested.
					var req = WebRequest.Create(string.Format("https://api.flightradar24.com/common/v1/flight/list.json?query={0}{1}&fetchBy=flight&page=1&limit=100&token=", airlineCode, flightNumber));
					req.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
					((HttpWebRequest)req).Referer = "https://www.flightradar24.com/data/flights";
					((HttpWebRequest)req).AllowAutoRedirect = true;
					((HttpWebRequest)req).UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.96 Safari/537.36";

					string responseBody = null;

					using (var webResponse = (HttpWebResponse)req.GetResponse()) {
						using (var rdr = new StreamReader(webResponse.GetResponseStream())) {
							responseBody = rdr.ReadToEnd();
						}
					}

					var result = new List<AirportFlight>();

					var parser = new StringParser(responseBody);

					string dataString = null;

					// The body is not parsed as JSON. The text after "data": up to the first }}}],
					// is cut into pieces at each {"identification": marker, and the text before
					// the first marker becomes a piece too. Any piece for which
					// AirportFlight.FromJson returns null is dropped. If either marker is missing,
					// the result is an empty list and still a success.
					if (parser.skipToEndOf("\"data\":") && parser.extractTo("}}}],", ref dataString)) {
						foreach (var flightJson in dataString.Split(new string[] { "{\"identification\":" }, StringSplitOptions.None)) {
							var flight = AirportFlight.FromJson(flightJson);
							if (flight != null)
								result.Add(flight);
						}
					}

					response.Result = result;
				}
				catch (Exception ex) {
					response.Success = false;
					response.Error = NetworkHelper.IsConnectedToInternet() ? ex.Message : NoInternet;
					response.ErrorType = ex.GetType().ToString();
				}

				e.Result = response;
			};

			bw.RunWorkerCompleted += (sender, e) => {
				if (FindFlightsByNumberCompleted != null)
					FindFlightsByNumberCompleted(this, (ElvevikServiceResponse<List<AirportFlight>>)e.Result);
			};

			bw.RunWorkerAsync();
		}

		public void FindFlightsByLocationAndDate(Airport originAirport, Airport destAirport, DateTime startDate, DateTime endDate, string airlineCode = null) {
			var bw = new BackgroundWorker();

			bw.DoWork += (sender, e) => {
				var response = new ElvevikServiceResponse<List<AirportFlight>>();

				try {
					// These ServicePointManager settings are process-wide, so they apply to every
					// later request in the app, not only this one.
					ServicePointManager.Expect100Continue = true;
					ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

					// Dates are sent day first without padding, for example 5 March 2018 becomes
					// 5/3/2018, whatever the device's culture.
					var req = WebRequest.Create(string.Format("https://api.skypicker.com/flights?flyFrom={0}&to={1}&dateFrom={2}&dateTo={3}&partner=picky&direct_flights=1",
						originAirport.Code, destAirport.Code, startDate.ToString("d/M/yyyy", CultureInfo.InvariantCulture), endDate.ToString("d/M/yyyy", CultureInfo.InvariantCulture)));
					req.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
					((HttpWebRequest)req).Referer = "https://www.flightradar24.com/data/flights";
					((HttpWebRequest)req).AllowAutoRedirect = true;
					((HttpWebRequest)req).UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.96 Safari/537.36";

					string responseBody = null;

					using (var webResponse = (HttpWebResponse)req.GetResponse()) {
						using (var rdr = new StreamReader(webResponse.GetResponseStream())) {
							responseBody = rdr.ReadToEnd();
						}
					}

					var flights = new List<AirportFlight>();

					// The body is split at each {"quality": marker. Each piece goes to FromJson
					// with the origin, the destination and the optional airline code, and null
					// results are dropped.
					foreach (var flightJson in responseBody.Split(new string[] { "{\"quality\":" }, StringSplitOptions.None)) {
						var flight = AirportFlight.FromJson(flightJson, originAirport, destAirport, airlineCode);
						if (flight != null)
							flights.Add(flight);
					}

					response.Result = flights;
				}
				catch (Exception ex) {
					response.Success = false;
					response.Error = NetworkHelper.IsConnectedToInternet() ? ex.Message : NoInternet;
					response.ErrorType = ex.GetType().ToString();
				}

				e.Result = response;
			};

			bw.RunWorkerCompleted += (sender, e) => {
				if (FindFlightsByLocationAndDateCompleted != null)
					FindFlightsByLocationAndDateCompleted(this, (ElvevikServiceResponse<List<AirportFlight>>)e.Result);
			};

			bw.RunWorkerAsync();
		}

		public void GetAircraftInfo(string tailNumber) {
			var bw = new BackgroundWorker();

			bw.DoWork += (sender, e) => {
				var response = new ElvevikServiceResponse<AircraftInfo>();

				try {
					// Uses the same cached lookup as the flight refresh, so an empty tail number
					// gives an empty AircraftInfo rather than an error.
					var result = PrivateGetAircraftInfo(tailNumber, _cacheFolder);

					response.Result = result;
				} catch (Exception ex) {
					response.Success = false;
					response.Error = NetworkHelper.IsConnectedToInternet() ? ex.Message : NoInternet;
					response.ErrorType = ex.GetType().ToString();
				}

				e.Result = response;
			};

			bw.RunWorkerCompleted += (sender, e) => {
				if (GetAircraftInfoCompleted != null)
					GetAircraftInfoCompleted(this, (ElvevikServiceResponse<AircraftInfo>)e.Result);
			};

			bw.RunWorkerAsync();
		}

		public void GetAircraftImage(string airlineCode, string aircraftType) {
			// Upper-cased on the calling thread, so a null argument throws here rather than
			// through the event, and differently cased inputs share one cache file.
			airlineCode = airlineCode.ToUpper();
			aircraftType = aircraftType.ToUpper();

			var bw = new BackgroundWorker();

			bw.DoWork += (sender, e) => {
				var response = new ElvevikServiceResponse<byte[]>();

				try {
					// PrivateGetAircraftImage returns null when it hits an exception, so a failure
					// inside it arrives here as a successful response with a null Result.
					var result = PrivateGetAircraftImage(_cacheFolder, airlineCode, aircraftType);

					response.Result = result;
				} catch (Exception ex) {
					response.Success = false;
					response.Error = NetworkHelper.IsConnectedToInternet() ? ex.Message : NoInternet;
					response.ErrorType = ex.GetType().ToString();
				}

				e.Result = response;
			};

			bw.RunWorkerCompleted += (sender, e) => {
				if (GetAircraftImageCompleted != null)
					GetAircraftImageCompleted(this, (ElvevikServiceResponse<byte[]>)e.Result);
			};

			bw.RunWorkerAsync();
		}

		/// <summary>
		/// Refreshes one flight and returns a new FlightInfo, or null with the reason in exception.
		/// It resolves the carrier code, makes sure the flight has a FlightId, and downloads the
		/// status JSON. It then adds travel parameters, tail number, aircraft info and terminals
		/// and gates to the parsed result. Any exception along the way, including one from a
		/// follow-up request, discards the result and returns null.
		/// </summary>
		static FlightInfo PrivateGetUpdatedFlightInfo(string cacheFolder, FlightInfo flight, out Exception exception) {
			try {
				const string flightStatsUserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.96 Safari/537.36";

				// FixUpCode may download its code lists on first use. The adjusted code goes into
				// the status, travel-parameter and terminal URLs, while GetFlightId and
				// PrivateGetTailNumber receive the unadjusted code.
				var code = FixUpCode(flight.Code);

				var departureTime = flight.DepartureTime.Scheduled ?? flight.DepartureTime.Estimated ?? flight.DepartureTime.Actual;
				if (departureTime == null) {
					exception = new Exception("No departure information available for this flight.");
					return null;
				}                   

				// The flight id is looked up once and then kept on the flight, so later refreshes
				// skip the tracker page scrape. A flight read back from the database keeps a
				// missing id as an empty one.
				if (string.IsNullOrEmpty(flight.FlightId)) {
					var fid = GetFlightId(flight.Code, flight.FlightNumber, departureTime.Value.Date, flight.DepartureAirport.Code, flight.ArrivalAirport.Code, out exception);

					if (fid == null) {
						if (exception == null)
							exception = new Exception("This flight could not be identified.");
						return null;
					}

					// The id is written onto the caller's flight object, so it stays there even if
					// the steps below fail.
					flight.FlightId = fid;
				}

				var guid = GuidHelper.NewLongGuid();
				var rqid = GuidHelper.ShortGuid(Guid.NewGuid());
				var depDate = departureTime.GetValueOrDefault();

				// Each request carries a new long guid and short rqid, and the referer names the
				// tracker page for the same flight, date and id.
				var url = string.Format("https://www.flightstats.com/v2/api-next/flick/{0}?guid={1}&airline={2}&flight={3}&flightPlan=true&rqid={4}",
					flight.FlightId, guid, code, flight.FlightNumber, rqid);

				var referer = string.Format("https://www.flightstats.com/v2/flight-tracker/{0}/{1}?year={2}&month={3}&date={4}&flightId={5}",
					code, flight.FlightNumber, depDate.Year, depDate.Month, depDate.Day, flight.FlightId);

				string json = null;

				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

				// Fixed pauses before each request to the status site space out the consecutive
				// calls a single refresh makes.
				Thread.Sleep(500);

				using (var webClient = new WebClient()) {
					webClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
					webClient.Headers.Add(HttpRequestHeader.UserAgent, flightStatsUserAgent);
					webClient.Headers.Add(HttpRequestHeader.Referer, referer);
				    
					json = webClient.DownloadString(url);
				}

				// The JSON is parsed together with the original flight and may set exception. A
				// null result skips all the extra lookups below.
				var result = FlightInfo.FromUpdatedJson(json, flight, out exception);

				if (result != null) {
					// hasLanded is true once the parsed arrival has an actual time.
					result.TravelParms = PrivateGetAircraftTravelParms(code, result.FlightNumber, depDate, result.FlightId, result.ArrivalTime.Actual != null);

					// The tail number is scraped only when the status JSON left it empty.
					// PrivateGetTailNumber can return null or an empty string, and either one
					// makes PrivateGetAircraftInfo return an empty record.
					if (string.IsNullOrEmpty(result.TailNumber)) {
						result.TailNumber = PrivateGetTailNumber(result.Code, result.FlightNumber, depDate, result.FlightId);
					}

					var aircraft = PrivateGetAircraftInfo(result.TailNumber, cacheFolder);
					// A null aircraft leaves any AircraftInfo already on the result in place;
					// PrivateGetAircraftInfo returns null when, for example, there is no cache
					// folder.
					if (aircraft != null)
						result.AircraftInfo = aircraft;

					// Extended details are fetched when the departure terminal, departure gate or
					// arrival terminal is missing; a missing arrival gate alone does not trigger
					// the fetch.
					if (string.IsNullOrEmpty(result.DepartureAirport.Terminal) || string.IsNullOrEmpty(result.DepartureAirport.Gate) || string.IsNullOrEmpty(result.ArrivalAirport.Terminal))
					{
						PrivateGetTerminalsAndGates(code, result.FlightNumber, depDate, result.FlightId, out var departureTerminal,
						  out var departureGate, out var arrivalTerminal, out var arrivalGate);

						result.UpdateTerminalsAndGates(departureTerminal, departureGate, arrivalTerminal, arrivalGate);
					}                       
				}

				return result;
			} catch (Exception ex) {
				exception = ex;
				return null;
			}
		}

		/// <summary>
		/// Scrapes the flight-details page for the tail number, taking the text between the fixed
		/// Tail Number markup and &lt;/h4&gt;. A dash becomes an empty string, a missing marker
		/// gives null, and network errors reach the caller.
		/// </summary>
		static string PrivateGetTailNumber(string airlineCode, string flightNumber, DateTime departureDate, string flightId) {
			var url = string.Format("https://www.flightstats.com/v2/flight-details/{0}/{1}?year={2}&month={3}&date={4}&flightId={5}",
				airlineCode, flightNumber, departureDate.Year, departureDate.Month, departureDate.Day, flightId);
			const string userAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.96 Safari/537.36";
			var referer = string.Format("https://www.flightstats.com/v2/flight-tracker/{0}/{1}?year={2}&month={3}&date={4}",
				airlineCode, flightNumber, departureDate.Year, departureDate.Month, departureDate.Day);

			string html = null;

			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

			Thread.Sleep(600);

			using (var webClient = new WebClient()) {
				webClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
				webClient.Headers.Add(HttpRequestHeader.UserAgent, userAgent);
				webClient.Headers.Add(HttpRequestHeader.Referer, referer);
				html = webClient.DownloadString(url);
			}

			string result = null;

			const string startText = "<p class=\"title\">Tail Number</p><p class=\"subtitle\"></p><h4 class=\"detail\">";

			var parser = new StringParser(html);

			if (parser.skipToEndOf(startText) && parser.extractTo("</h4>", ref result)) {
				if (result == "-")
					result = string.Empty;
				return result;
			}
			return null;
		}

		/// <summary>
		/// Reads terminal and gate strings from the extended-details JSON. All four outs start as
		/// null and are then overwritten by JsonHelper.GetProperty on each dotted path. Download or
		/// parse errors reach the caller.
		/// </summary>
		static void PrivateGetTerminalsAndGates(string airlineCode, string flightNumber, DateTime departureDate, string flightId,
			out string departureTerminal, out string departureGate, out string arrivalTerminal, out string arrivalGate) {
			departureTerminal = null;
			departureGate = null;
			arrivalTerminal = null;
			arrivalGate = null;

			var userAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.96 Safari/537.36";
			var rqid = GuidHelper.ShortGuid(Guid.NewGuid());
			var url = string.Format("https://www.flightstats.com/v2/api/extendedDetails/{0}/{1}/{2}/{3}/{4}/{5}?rqid={6}",
				airlineCode, flightNumber, departureDate.Year, departureDate.Month, departureDate.Day, flightId, rqid);
			var referer = string.Format("https://www.flightstats.com/v2/flight-tracker/{0}/{1}?year={2}&month={3}&date={4}",
				airlineCode, flightNumber, departureDate.Year, departureDate.Month, departureDate.Day);

			string json = null;

			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

			Thread.Sleep(500);

			using (var webClient = new WebClient()) {
				webClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
				webClient.Headers.Add(HttpRequestHeader.UserAgent, userAgent);
				webClient.Headers.Add(HttpRequestHeader.Referer, referer);
				json = webClient.DownloadString(url);
			}

			var jobj = JObject.Parse(json);
			departureTerminal = JsonHelper.GetProperty(jobj, "departureAirport.terminal");
			departureGate = JsonHelper.GetProperty(jobj, "departureAirport.gate");
			arrivalTerminal = JsonHelper.GetProperty(jobj, "arrivalAirport.terminal");
			arrivalGate = JsonHelper.GetProperty(jobj, "arrivalAirport.gate");       
		}

		/// <summary>
		/// Fetches the flight-tracker page for this flight and passes its whole body to
		/// AircraftTravelParms.FromJson along with hasLanded. Errors reach the caller.
		/// </summary>
		static AircraftTravelParms PrivateGetAircraftTravelParms(string airlineCode, string flightNumber, DateTime departureDate, string flightId, bool hasLanded) {
			var webRequest = System.Net.WebRequest.Create(string.Format("https://www.flightstats.com/v2/flight-tracker/{0}/{1}?year={2}&month={3}&date={4}&flightId={5}",
				airlineCode, flightNumber, departureDate.Year, departureDate.Month, departureDate.Day, flightId));
			webRequest.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
			((HttpWebRequest)webRequest).AllowAutoRedirect = true;
			((HttpWebRequest)webRequest).UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.96 Safari/537.36";
			((HttpWebRequest)webRequest).Referer = "https://www.flightstats.com/";

			string content = null;

			Thread.Sleep(600);

			using (var webResponse = (HttpWebResponse)webRequest.GetResponse()) {
				using (var rdr = new StreamReader(webResponse.GetResponseStream())) {
					content = rdr.ReadToEnd();
				}
			}

			return AircraftTravelParms.FromJson(content, hasLanded);
		}

		/// <summary>
		/// Returns an AircraftInfo for a tail number, cached per upper-cased tail, so N123AB lives
		/// in ai_N123AB.dat. An empty tail gives FromHtml of two empty strings instead of null, and
		/// a missing cache folder gives null without any request. The first lookup for a tail
		/// parses the page and saves it with ToFile; later lookups read that file.
		/// </summary>
		static AircraftInfo PrivateGetAircraftInfo(string tailNumber, string cacheFolder) {
			if (string.IsNullOrEmpty(tailNumber)) {
				return AircraftInfo.FromHtml(string.Empty, string.Empty);
			}

			tailNumber = tailNumber.ToUpper();

			AircraftInfo result = null;

			if (!string.IsNullOrEmpty(cacheFolder)) {
				var filename = string.Format(Path.Combine(cacheFolder, AircraftInfoFilename), tailNumber.ToUpper());

				if (File.Exists(filename))
					result = AircraftInfo.FromFile(filename);
				else {
					var webRequest = System.Net.HttpWebRequest.Create(string.Format("https://planefinder.net/data/aircraft/{0}", tailNumber));
					webRequest.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
					((HttpWebRequest)webRequest).AllowAutoRedirect = true;
					((HttpWebRequest)webRequest).UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.96 Safari/537.36";
					((HttpWebRequest)webRequest).Referer = "https://planefinder.net/data/";

					Thread.Sleep(600);

					using (var webResponse = (HttpWebResponse)webRequest.GetResponse()) {
						using (var rdr = new StreamReader(webResponse.GetResponseStream())) {
							result = AircraftInfo.FromHtml(rdr.ReadToEnd(), tailNumber);
							result.ToFile(filename);
						}
					}
				}
			}

			return result;
		}

		static Dictionary<string, string> SubstitutedCodes = null;
		static List<string> AsteriskedCodes = null;

		static string FixUpCode(string code) {
			// Both lists are downloaded once per process and kept in statics, which are set only
			// once both are filled. If either download throws, both are fetched again on the next
			// call.
			if (AsteriskedCodes == null || SubstitutedCodes == null) {
				var content = string.Empty;

				// Both lists are fetched with NoCacheNoStore, so each rebuild gets a fresh copy.
				var asteriskRequest = System.Net.WebRequest.Create("http://flightdata.example/elvevik/data/_codeAsterisk.dat");
				asteriskRequest.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
				using (var webResponse = (HttpWebResponse)asteriskRequest.GetResponse()) {
					using (var rdr = new StreamReader(webResponse.GetResponseStream())) {
						content = rdr.ReadToEnd();
					}
				}

				var asteriskedCodes = new List<string>();
				// Split() with no arguments splits on any whitespace; the empty tokens produced by
				// repeated separators are skipped.
				foreach (var asteriskedCode in content.Split()) {
					if (asteriskedCode.Length > 0)
						asteriskedCodes.Add(asteriskedCode);
				}

				var replaceRequest = System.Net.WebRequest.Create("http://flightdata.example/elvevik/data/_codeReplace.dat");
				replaceRequest.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
				using (var webResponse = (HttpWebResponse)replaceRequest.GetResponse()) {
					using (var rdr = new StreamReader(webResponse.GetResponseStream())) {
						content = rdr.ReadToEnd();
					}
				}

				var substitutedCodes = new Dictionary<string, string>();
				foreach (var substitution in content.Split()) {
					if (substitution.Length > 0) {
						// Each substitution entry is "FROM\TO". Entries without exactly one
						// backslash are ignored. A duplicate FROM makes Dictionary.Add throw.
						var pair = substitution.Split(new char[] { '\\' });
						if (pair.Length == 2)
							substitutedCodes.Add(pair[0], pair[1]);
					}
				}

				AsteriskedCodes = asteriskedCodes;
				SubstitutedCodes = substitutedCodes;
			}

			// Only the incoming code is upper-cased, so list entries must already be upper case to
			// match. The asterisk list is checked first: a code in it, such as AB, becomes AB*
			// even if it is also in the substitution list. Otherwise a listed code is swapped for
			// its replacement, and any other code is returned unchanged.
			code = code.ToUpper();

			if (AsteriskedCodes.Contains(code))
				return code + "*";
			if (SubstitutedCodes.Keys.Contains(code))
				return SubstitutedCodes[code];
			return code;
		}

		/// <summary>
		/// Returns the PNG bytes for an airline and aircraft type pair, downloading and caching
		/// them on first use. On any exception it returns null, and the exception itself is not
		/// reported.
		/// </summary>
		static byte[] PrivateGetAircraftImage(string cacheFolder, string airlineCode, string aircraftType) {
			try {
				byte[] result = null;

				var filename = string.Format(Path.Combine(cacheFolder, AircraftImageFilename), airlineCode, aircraftType);

				// A download is made only when there is a cache folder and no cached file;
				// afterwards the cached file is read in either case.
				if (!string.IsNullOrEmpty(cacheFolder) && !File.Exists(filename)) {
					var url = string.Format("https://planefinder.net/flightstat/v1/getImage.php?airlineCode={0}&aircraftType={1}&skipFuzzy=1", airlineCode, aircraftType);

					if (!string.IsNullOrEmpty(url)) {
						using (var bitmap = DownloadBitmapFromUrl(url))
						using (var fs = new FileStream(filename, FileMode.Create)) {
							bitmap.Compress(Bitmap.CompressFormat.Png, 100, fs);
						}
					}
				}

				if (File.Exists(filename))
					result = File.ReadAllBytes(filename);

				return result;
			} catch (Exception) {
				return null;
			}
		}

		/// <summary>
		/// Finds the tracker's flight id for a flight on a given date between two airports by
		/// scraping the flight-tracker page. It takes the page's embedded state between
		/// __NEXT_DATA__ = and module={}, parses it as JSON and walks
		/// props.initialState.flightTracker.otherDays. On failure it returns null with exception
		/// set; when nothing matches it returns null with exception left null.
		/// </summary>
		static string GetFlightId(string airlineCode, string flightNumber, DateTime departureDate, string departureAirport, string arrivalAirport, out Exception exception) {
			exception = null;

			try {
				var code = FixUpCode(airlineCode);
				var url = string.Format("https://www.flightstats.com/v2/flight-tracker/{0}/{1}?year={2}&month={3}&date={4}",
					code, flightNumber, departureDate.Year, departureDate.Month, departureDate.Day);
				const string userAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/58.0.3029.96 Safari/537.36";
				const string referer = "https://www.flightstats.com";

				string html = null;

				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

				using (var webClient = new WebClient()) {
					webClient.CachePolicy = new RequestCachePolicy(RequestCacheLevel.BypassCache);
					webClient.Headers.Add(HttpRequestHeader.UserAgent, userAgent);
					webClient.Headers.Add(HttpRequestHeader.Referer, referer);
					html = webClient.DownloadString(url);
				}

				string nextData = null;

				var parser = new StringParser(html);

				if (parser.skipToEndOf("__NEXT_DATA__ = ") && parser.extractTo("module={}", ref nextData)) {
					nextData = nextData.Trim();

					// dayKey is the day padded to two digits, a hyphen, then the text from
					// GetMonthAbbrevEnglish, so the 5th of a month starts with 05-. It must equal
					// an entry's date1 exactly.
					var dayKey = string.Format("{0:00}-{1}", departureDate.Day, DateTimeHelper.GetMonthAbbrevEnglish(departureDate));

					var otherDays = JObject.Parse(nextData).SelectToken("props.initialState.flightTracker.otherDays");
					if (otherDays != null) {
						foreach (var day in otherDays.Children()) {
							if (JsonHelper.GetProperty(day, "date1") == dayKey) {
								var dayFlights = day.SelectToken("flights");
								if (dayFlights != null) {
									foreach (var dayFlight in dayFlights.Children()) {
										var fromCode = JsonHelper.GetProperty(dayFlight, "departureAirport.fs");
										var toCode = JsonHelper.GetProperty(dayFlight, "arrivalAirport.fs");

										// The airport codes are compared exactly, case included,
										// against the fs codes, and the first matching flight
										// wins.
										if (fromCode == departureAirport && toCode == arrivalAirport) {
											var flightUrl = JsonHelper.GetProperty(dayFlight, "url");
											if (flightUrl != null) {
												const string flightIdParam = "&flightId=";
												// The id is everything after &flightId= in the url,
												// so a url ending in &date=5&flightId=987 gives 987.
												var pos = flightUrl.IndexOf(flightIdParam);
												if (pos != -1)
													return flightUrl.Substring(pos + flightIdParam.Length);
											}
										}
									}
								}
							}
						}
					}
				}

				return null;
			} catch (Exception ex) {
				exception = ex;
				return null;
			}
		}
	}
}
