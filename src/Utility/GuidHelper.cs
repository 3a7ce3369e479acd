using System;

namespace Elvevik.Utility
{
	static class GuidHelper
	{
		/// <summary>
		/// A new random id of 64 hex digits.
		/// </summary>
		public static string NewLongGuid()
		{
			return Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
		}

		/// <summary>
		/// The guid as 22 URL-safe base64 characters.
		/// </summary>
		public static string ShortGuid(Guid guid)
		{
			return Convert.ToBase64String(guid.ToByteArray()).Replace("/", "_").Replace("+", "-").Substring(0, 22);
		}
	}
}
