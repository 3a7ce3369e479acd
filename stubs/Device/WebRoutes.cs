// The phone's network: every scheme and host the app names is routed to the replacement web
// server (stubs/FlightWeb), so https://api.example.com/p?q is fetched from $ELVEVIK_WEB/api.example.com/p?q.
using System;
using System.Net;

namespace Device
{
	public class WebRoutes : IWebRequestCreate
	{
		static readonly string[] Hosts =
		{
			"http://flightdata.example/",
			"http://www.airdata.example/",
			"http://www.flightdata-host.example/",
			"http://www.flightdata.example/",
			"http://www.flightview.com/",
			"https://www.flightview.com/",
			"https://api.flightradar24.com/",
			"https://www.flightradar24.com/",
			"https://api.skypicker.com/",
			"https://planefinder.net/",
			"https://www.flightstats.com/"
		};

		static bool _registered;

		/// <summary>The replacement server's address, such as http://127.0.0.1:5080.</summary>
		public static string Server { get; private set; }

		public static void Register(string server)
		{
			Server = server?.TrimEnd('/');
			if (_registered || string.IsNullOrEmpty(Server))
				return;
			foreach (var host in Hosts)
				WebRequest.RegisterPrefix(host, new WebRoutes());
			_registered = true;
		}

		public WebRequest Create(Uri uri)
		{
			var routed = new Uri($"{Server}/{uri.Host}{uri.PathAndQuery}");
			return WebRequest.CreateDefault(routed);
		}
	}
}
