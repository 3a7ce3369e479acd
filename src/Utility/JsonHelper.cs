using System;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Elvevik.Utility
{
	static class JsonHelper
	{
		/// <summary>
		/// The value at a dotted path such as "airport.origin.code.iata", as a string; null where
		/// the path is missing or its value is null.
		/// </summary>
		public static string GetProperty(JToken token, string path)
		{
			var value = token.SelectToken(path);
			if (value == null || value.Type == JTokenType.Null) return null;
			return value is JValue jvalue ? Convert.ToString(jvalue.Value, CultureInfo.InvariantCulture) : value.ToString();
		}
	}
}
