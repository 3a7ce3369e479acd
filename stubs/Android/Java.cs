// Android stand-in: the Java.* types the app calls (Java.Lang.Object, Java.IO.File, Java.Util.Locale).
using System;

namespace Java.Lang
{
	/// <summary>The root of the Android objects; here a plain .NET object.</summary>
	public class Object : IDisposable
	{
		public Object()
		{
		}

		public Object(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
		{
		}

		public void Dispose()
		{
		}
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path)
		{
			Path = path;
		}

		public string Path { get; }

		public string AbsolutePath => System.IO.Path.GetFullPath(Path);
	}
}

namespace Java.Util
{
	/// <summary>A language and a country, written "en_US" as Java writes them.</summary>
	public class Locale : Java.Lang.Object
	{
		public Locale(string language, string country)
		{
			Language = language.ToLowerInvariant();
			Country = country.ToUpperInvariant();
		}

		public string Language { get; }

		public string Country { get; }

		public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
	}
}
