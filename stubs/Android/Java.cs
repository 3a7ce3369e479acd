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
	public class Locale : Java.Lang.Object
	{
		readonly string _name;

		public Locale(string name)
		{
			_name = name;
		}

		public override string ToString() => _name;
	}
}
