/*
 * Application object holding app-wide static state: the context, the database and a stack of
 * airports. It also registers a handler for uncaught exceptions. That handler writes a plain-text
 * error log to external storage and shows a toast with the log's path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Graphics;
using Elvevik.Utility;

namespace Elvevik
{
	[Application]
	internal class ElvevikApp : Application
	{
		/// <summary>
		/// Both constructors set the same static state, so AppContext and AirportStack are ready
		/// whichever one the runtime calls.
		/// </summary>
		public ElvevikApp() : base()
		{
			AppContext = this;
			AirportStack = new Stack<Airport>();
		}

		public ElvevikApp(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			AppContext = this;
			AirportStack = new Stack<Airport>();
		}

		public static Context AppContext
		{
			get;
			private set;
		}

		public static string AppTitle
		{
			get
			{
				return "Elvevik";
			}
		}

		public static Color BackgroundColor
		{
			get
			{
				return Color.ParseColor("#1565c0");
			}
		}

		/// <summary>
		/// Starts null; this class never assigns it.
		/// </summary>
		public static Database Database
		{
			get;
			set;
		}

		public static Stack<Airport> AirportStack
		{
			get;
			private set;
		}

		public override void OnCreate()
		{
			base.OnCreate();

			Initialize();
		}

		private void Initialize()
		{
			// Registered in OnCreate, so exceptions thrown before that point do not reach this
			// handler.
			AndroidEnvironment.UnhandledExceptionRaiser += HandleUncaughtException;
		}

		private void HandleUncaughtException(object sender, RaiseThrowableEventArgs e)
		{
			var logFilename = WriteErrorLogFile(e.Exception);
			// The exception is marked handled only after the log is written, so the runtime does
			// not go on to treat it as unhandled.
			e.Handled = true;
			var msg = $"{AppTitle} encountered an error. Please view the {AppTitle} error log file {logFilename}.";
			Toast.MakeText(ApplicationContext, msg, ToastLength.Long).Show();
		}

		/// <summary>
		/// Builds sections in this order: header, software version, platform, error message and
		/// stack trace. Returns the full path of the file written.
		/// </summary>
		private static string WriteErrorLogFile(Exception ex)
		{
			var nowDateTime = DateTime.Now;
			var errorLog = string.Format("Elvevik Android Error Log generated at {0} {1}", nowDateTime.ToShortDateString(), nowDateTime.ToLongTimeString());

			errorLog += "\nPlease email this file to support@errors.example.  Thank you!";
			errorLog += "\n\n";
			errorLog += "---- Start of error log ----\n";

			errorLog += "\nSoftware Version";
			errorLog += "\n================";
			// The version name comes from the package manager for this app's own package.
			errorLog += $"\nElvevik {Context.PackageManager.GetPackageInfo(Context.PackageName, 0).VersionName}";
			errorLog += "\n";

			errorLog += "\nPlatform";
			errorLog += "\n========";
			errorLog += $"\nComputer: {$"{Build.Manufacturer} {Build.Product} {Build.Model}"}";
			errorLog += $"\nOS: {$"Android {Build.VERSION.Codename} Release {Build.VERSION.Release} SDK {Build.VERSION.Sdk}"}";
			// SystemClock.UptimeMillis counts time since boot, not including deep sleep.
			errorLog += $"\nUptime: {TimeSpan.FromMilliseconds(SystemClock.UptimeMillis())}";
			errorLog += "\n";

			errorLog += "\nError";
			errorLog += "\n=====";
			errorLog += $"\n{ExceptionHelper.GetFullMessage(ex)}";
			errorLog += "\n";

			errorLog += "\nStack Trace";
			errorLog += "\n===========";
			errorLog += $"\n{ex.StackTrace}";
			errorLog += "\n";

			errorLog += "\n---- End of error log ----";
			errorLog += "\n";

			// The log goes to a "Elvevik" folder at the external storage root, which is created
			// on first use.
			string logFolder = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Elvevik");
			// The name carries the time to the second, e.g. ElvevikError_2019-03-04-151207.txt,
			// so errors in different seconds never overwrite each other.
			string logFilename = Path.Combine(logFolder, string.Format("ElvevikError_{0}.txt",
																	   DateTime.Now.ToString("yyyy-MM-dd-HHmmss")));
			if (!Directory.Exists(logFolder))
			{
				Directory.CreateDirectory(logFolder);
			}
			File.WriteAllText(logFilename, errorLog);

			return logFilename;
		}
	}
}
