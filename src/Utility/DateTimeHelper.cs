using System;
using System.Globalization;

namespace Elvevik.Utility
{
	static class DateTimeHelper
	{
		static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Unix seconds as a UTC time.
		/// </summary>
		public static DateTime DateTimeFromUnixTime(long unixTime)
		{
			return UnixEpoch.AddSeconds(unixTime);
		}

		/// <summary>
		/// A UTC time as whole Unix seconds.
		/// </summary>
		public static long UnixTimeFromDateTime(DateTime dateTime)
		{
			return (long)(dateTime - UnixEpoch).TotalSeconds;
		}

		/// <summary>
		/// For example 95 gives "1h 35m" and 40 gives "40m".
		/// </summary>
		public static string MinutesToHoursAndMins(int minutes)
		{
			if (minutes < 60) return string.Format("{0}m", minutes);
			return string.Format("{0}h {1:00}m", minutes / 60, minutes % 60);
		}

		/// <summary>
		/// The English month abbreviation, for example "Mar", whatever the device's language.
		/// </summary>
		public static string GetMonthAbbrevEnglish(DateTime dateTime)
		{
			return dateTime.ToString("MMM", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// How long before "to" the time "from" was, for example "just now", "1 minute ago" or
		/// "3 hours ago".
		/// </summary>
		public static string GetTimeDifferenceDescription(this DateTime from, DateTime to)
		{
			var span = to - from;
			if (span.TotalSeconds < 60) return "just now";
			if (span.TotalMinutes < 60) return Ago((int)span.TotalMinutes, "minute");
			if (span.TotalHours < 24) return Ago((int)span.TotalHours, "hour");
			return Ago((int)span.TotalDays, "day");
		}

		static string Ago(int count, string unit)
		{
			return string.Format("{0} {1}{2} ago", count, unit, count == 1 ? string.Empty : "s");
		}
	}
}
