using System;
using System.Net;
using System.Net.Sockets;
using Device;
using FlightWeb;

namespace Elvevik.Tests
{
	/// <summary>
	/// The replacement web server, started once in process on a free loopback port, with the
	/// phone's web routes pointed at it. Its clock stands at noon UTC on one day, so the same
	/// flights are scheduled, in the air, late, canceled or landed whenever the tests run.
	/// </summary>
	static class TestWeb
	{
		public static readonly DateTime Noon = new DateTime(2026, 3, 10, 12, 0, 0, DateTimeKind.Utc);

		static string _url;

		public static string Url
		{
			get
			{
				if (_url == null)
				{
					var listener = new TcpListener(IPAddress.Loopback, 0);
					listener.Start();
					var port = ((IPEndPoint)listener.LocalEndpoint).Port;
					listener.Stop();
					var url = $"http://127.0.0.1:{port}";
					FlightWebServer.Create(url, () => Noon).StartAsync().GetAwaiter().GetResult();
					WebRoutes.Register(url);
					_url = url;
				}
				return _url;
			}
		}

		/// <summary>
		/// A started phone, as TestPhone.Started, whose web requests reach the server.
		/// </summary>
		public static Phone Phone(string dataDir = null)
		{
			_ = Url;	// starts the server and routes the phone to it
			return TestPhone.Started(dataDir);
		}
	}
}
