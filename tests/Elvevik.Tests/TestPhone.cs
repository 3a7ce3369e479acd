using System;
using System.IO;
using Device;
using Xunit;

// The phone's host is one per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elvevik.Tests
{
	/// <summary>
	/// Starts the app on the phone, in process, on a device folder of its own.
	/// </summary>
	static class TestPhone
	{
		public static string NewDataDir()
		{
			var dir = Path.Combine(Path.GetTempPath(), "elvevik-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// A phone whose app has the storage permission, started and waited for until its
		/// buttons (or the given text) show.
		/// </summary>
		public static Phone Started(string dataDir = null, string shown = "btnArrivalsDepartures Button")
		{
			dataDir = dataDir ?? NewDataDir();
			File.WriteAllText(Path.Combine(dataDir, "permissions.txt"), Android.Manifest.Permission.WriteExternalStorage + "\n");
			var phone = new Phone(dataDir);
			phone.WaitFor(shown);
			return phone;
		}

		/// <summary>
		/// Runs the commands in turn and returns the last screen.
		/// </summary>
		public static string Do(this Phone phone, params string[] commands)
		{
			var screen = string.Empty;
			foreach (var command in commands)
				screen = phone.Do(command);
			return screen;
		}

		/// <summary>
		/// Runs the loop until the screen holds the text (or, with gone, no longer holds it), for
		/// at most the given time.
		/// </summary>
		public static string WaitFor(this Phone phone, string text, bool gone = false, int ms = 15000)
		{
			var screen = phone.Do("show");
			for (var waited = 0; screen.Contains(text) == gone && waited < ms; waited += 100)
				screen = phone.Do("wait 100");
			return screen;
		}
	}
}
