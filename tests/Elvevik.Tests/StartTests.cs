/*
 * Drives the app through a simulated phone: Phone.Do sends commands such as "show", "tap",
 * "button" and "back" and returns the screen as text, and TestPhone supplies new data folders and
 * already started phones. The tests cover the storage permission prompt on first start and its
 * denial, an unreadable database, saving settings across starts, and logging an exception thrown
 * on the UI loop.
 */
using System;
using System.IO;
using System.Linq;
using Device;
using Xunit;

namespace Elvevik.Tests
{
	/// <summary>
	/// The start job and the error log, through the phone's commands.
	/// </summary>
	public class StartTests
	{
		[Fact]
		public void FirstStartAsksForStorageThenShowsTheButtons()
		{
			var dataDir = TestPhone.NewDataDir();
			var phone = new Phone(dataDir);
			// The app's own notice comes first; its positive button brings the Allow/Deny prompt,
			// and the second positive button grants it.
			Assert.Contains("Permission Required", phone.Do("show"));
			Assert.Contains("[Allow] [Deny]", phone.Do("button positive"));
			var screen = phone.Do("button positive");
			Assert.DoesNotContain("btnMyFlights", screen);

			// The buttons appear only once the start job has finished, hence the wait.
			screen = phone.WaitFor("btnArrivalsDepartures Button");
			Assert.Contains("btnArrivalsDepartures Button", screen);
			Assert.Contains("btnMyFlights Button", screen);
			Assert.Contains("btnSettings Button", screen);
			Assert.Contains("Version 1.0", screen);
			Assert.True(Directory.Exists(Path.Combine(dataDir, "sdcard", "Elvevik")));
			Assert.True(File.Exists(Path.Combine(dataDir, "files", "Elvevik.db")));

			// a later start skips the prompt
			phone = TestPhone.Started(dataDir);
			Assert.DoesNotContain("[dialog]", phone.Do("show"));
			Assert.Contains("btnSettings Button", phone.Do("show"));
		}

		[Fact]
		public void DeniedPermissionEndsTheApp()
		{
			var phone = new Phone(TestPhone.NewDataDir());
			// Denying shows a notice, and confirming that notice ends the app without a crash.
			var screen = phone.Do("button positive", "button negative");
			Assert.Contains("Required Permission Not Granted", screen);

			phone.Do("button positive");
			Assert.True(phone.Ended);
			Assert.Null(phone.Crash);
		}

		[Fact]
		public void UnreadableDatabaseShowsTheFailureAndNoButtons()
		{
			var dataDir = TestPhone.NewDataDir();
			Directory.CreateDirectory(Path.Combine(dataDir, "files"));
			// A file at the database path that is not a database makes opening fail.
			File.WriteAllText(Path.Combine(dataDir, "files", "Elvevik.db"), "not a database");

			var screen = TestPhone.Started(dataDir, "An error occured").Do("show");
			Assert.Contains("An error occured while opening the Elvevik database.", screen);
			Assert.DoesNotContain("btnMyFlights", screen);
		}

		[Fact]
		public void SettingsRowsFlipTheirSwitchesAndBackSavesThem()
		{
			var dataDir = TestPhone.NewDataDir();
			var phone = TestPhone.Started(dataDir);
			// Each row is tapped once, so 24-hour clock turns on and metric units turn off.
			var screen = phone.Do("tap btnSettings", "tap tblRowUse24HourClock", "tap tblRowUseMetricUnits");
			Assert.Contains("switchUse24HourClock Switch \"Use 24-hour clock\" [x]", screen);
			Assert.Contains("switchUseMetricUnits Switch \"Use metric units\" [ ]", screen);
			// Back saves the switches; a new start on the same folder reads them back.
			phone.Do("back");

			screen = TestPhone.Started(dataDir).Do("tap btnSettings");
			Assert.Contains("switchUse24HourClock Switch \"Use 24-hour clock\" [x]", screen);
			Assert.Contains("switchUseMetricUnits Switch \"Use metric units\" [ ]", screen);
		}

		[Fact]
		public void ExceptionOnTheUiThreadIsLoggedAndTheAppGoesOn()
		{
			var dataDir = TestPhone.NewDataDir();
			var phone = TestPhone.Started(dataDir);
			// The exception is thrown from an item posted to the UI loop, outside any handler the
			// test could catch.
			Android.App.Host.Loop.Post(_ => throw new InvalidOperationException("Broken on purpose"), null);

			var screen = phone.Do("wait 10");
			// Exactly one error log is written to sdcard/Elvevik, the toast gives its full path,
			// and the app keeps running and still opens Settings.
			var log = Directory.GetFiles(Path.Combine(dataDir, "sdcard", "Elvevik"), "ElvevikError_*.txt").Single();
			Assert.Contains("toast: Elvevik encountered an error. Please view the Elvevik error log file " + log, screen);
			var text = File.ReadAllText(log);
			Assert.Contains("Elvevik 1.0", text);
			Assert.Contains("Broken on purpose", text);
			Assert.Contains("Stack Trace", text);
			Assert.False(phone.Ended);
			Assert.Contains("Settings", phone.Do("tap btnSettings"));
		}
	}
}
