// Android stand-in: Android.App - the application, activities and their lifecycle, alert dialogs.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Theme { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
		public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
	}

	public enum Result
	{
		Canceled = 0,
		Ok = -1
	}

	public class Application : ContextWrapper
	{
		public Application()
		{
		}

		public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>The application object, set by the host before OnCreate.</summary>
		public static Context Context { get; private set; }

		internal void SetContext(Context context) => Context = context;

		public virtual void OnCreate()
		{
		}
	}

	public class Activity : ContextWrapper
	{
		View _content;
		Menu _menu;
		string _title;

		internal Activity Caller;
		internal int RequestCode = -1;
		internal Result ResultCode = Result.Canceled;
		internal Intent ResultData;

		public Intent Intent { get; set; }

		public bool IsFinishing { get; internal set; }

		public string Title
		{
			get => _title;
			set => _title = value;
		}

		internal string Subtitle;

		internal View ContentView => _content;

		internal Menu OptionsMenu => _menu;

		protected virtual void OnCreate(Bundle savedInstanceState)
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnResume()
		{
		}

		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
		}

		public virtual void OnBackPressed()
		{
			Finish();
		}

		public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

		public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
		{
		}

		public void SetContentView(int layoutResId)
		{
			_content = LayoutInflater.Inflate(layoutResId, null);
		}

		public T FindViewById<T>(int id) where T : View => _content?.FindViewById<T>(id);

		public View CurrentFocus => _content?.FindFocus();

		public MenuInflater MenuInflater => new MenuInflater();

		public LayoutInflater LayoutInflater => new LayoutInflater(this);

		public void StartActivityForResult(Intent intent, int requestCode) => App.Host.StartActivity(this, intent, requestCode);

		public override void StartActivity(Intent intent) => App.Host.StartActivity(this, intent, -1);

		public void SetResult(Result resultCode) => SetResult(resultCode, null);

		public void SetResult(Result resultCode, Intent data)
		{
			ResultCode = resultCode;
			ResultData = data;
		}

		public virtual void Finish()
		{
			IsFinishing = true;
			App.Host.Finish(this);
		}

		public void FinishAndRemoveTask()
		{
			App.Host.FinishTask();
		}

		/// <summary>
		/// The animation ids are ignored, so switching activity is never animated here, where
		/// Android plays these enter and exit transitions.
		/// </summary>
		public void OverridePendingTransition(int enterAnim, int exitAnim)
		{
		}

		public void InvalidateOptionsMenu()
		{
			// Android rebuilds the menu through OnCreateOptionsMenu after an invalidation; this
			// stub keeps the existing menu and only calls OnPrepareOptionsMenu on it, on the next
			// turn of the host loop, and skips that once the activity is finishing.
			App.Host.Loop.PostDelayed(() =>
			{
				if (_menu != null && !IsFinishing)
					OnPrepareOptionsMenu(_menu);
			}, 0);
		}

		// ---- called by the host

		internal void PerformCreate() => OnCreate(null);

		internal void PerformStart()
		{
			OnStart();
			if (!IsFinishing)
				OnResume();
		}

		internal void PerformCreateOptionsMenu()
		{
			_menu = new Menu();
			if (OnCreateOptionsMenu(_menu))
				OnPrepareOptionsMenu(_menu);
		}

		internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
	}

	public class AlertDialog : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			readonly App.OpenDialog _dialog = new App.OpenDialog();

			public Builder(Context context)
			{
			}

			public Builder SetCancelable(bool cancelable)
			{
				_dialog.Cancelable = cancelable;
				return this;
			}

			public Builder SetTitle(string title)
			{
				_dialog.Title = title;
				return this;
			}

			public Builder SetMessage(string message)
			{
				_dialog.Message = message;
				return this;
			}

			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
			{
				_dialog.Positive = text;
				_dialog.OnPositive = () => handler?.Invoke(this, new DialogClickEventArgs());
				return this;
			}

			public AlertDialog Show()
			{
				App.Host.Dialog = _dialog;
				return new AlertDialog();
			}
		}
	}
}

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string InputMethodService = "input_method";
		public const string ConnectivityService = "connectivity";

		protected Context()
		{
		}

		protected Context(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
		{
		}

		public virtual Context ApplicationContext => Android.App.Application.Context;

		public virtual PM.PackageManager PackageManager => new PM.PackageManager();

		public virtual string PackageName => (string)App.Host.Manifest.Root.Attribute("package");

		public virtual Java.IO.File FilesDir => new Java.IO.File(App.Host.FilesDir);

		public virtual Res.AssetManager Assets => new Res.AssetManager();

		/// <summary>
		/// Only the input method and connectivity services exist in this stub; any other name gives
		/// null, where Android returns the named system service.
		/// </summary>
		public virtual Java.Lang.Object GetSystemService(string name)
		{
			switch (name)
			{
				case InputMethodService:
					return new Android.Views.InputMethods.InputMethodManager();
				case ConnectivityService:
					return new Android.Net.ConnectivityManager();
				default:
					return null;
			}
		}

		public virtual void StartActivity(Intent intent) => App.Host.StartActivity(null, intent, -1);
	}

	public class ContextWrapper : Context
	{
		public ContextWrapper()
		{
		}

		public ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}
	}

	public class Intent : Java.Lang.Object
	{
		public Intent()
		{
		}

		public Intent(Context packageContext, Type type)
		{
			ComponentType = type;
		}

		internal Type ComponentType { get; }
	}

	public class DialogClickEventArgs : EventArgs
	{
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		KeyboardHidden = 0x20
	}

	public enum ScreenOrientation
	{
		Portrait = 1
	}

	public enum Permission
	{
		Denied = -1,
		Granted = 0
	}

	[Flags]
	public enum PackageInfoFlags
	{
		None = 0
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string VersionName { get; internal set; }
	}

	public class PackageManager : Java.Lang.Object
	{
		/// <summary>Reads the package's version from the app's AndroidManifest.xml.</summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			// The package name and flags are ignored, so this always answers from this app's own
			// manifest, where Android looks up the named package and throws when it is not
			// installed.
			var root = App.Host.Manifest.Root;
			return new PackageInfo { VersionName = (string)root.Attribute(App.Host.AndroidNs + "versionName") };
		}
	}
}

namespace Android.Content.Res
{
	public class AssetManager : Java.Lang.Object
	{
		public System.IO.Stream Open(string fileName) => System.IO.File.OpenRead(System.IO.Path.Combine(App.Host.AppDir, "Assets", fileName));
	}

	public class ColorStateList : Java.Lang.Object
	{
		/// <summary>
		/// The states and colours are discarded, so a list built here holds no colour, unlike
		/// Android's, which keeps them.
		/// </summary>
		public ColorStateList(int[][] states, int[] colors)
		{
		}

		public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(new[] { new int[0] }, new int[] { color });
	}
}

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
	}

	public static class Build
	{
		/// <summary>
		/// Fixed values here, where Android reports those of the device it runs on.
		/// </summary>
		public static string Manufacturer => "Elvevik";
		public static string Product => "stand-in";
		public static string Model => "Phone";

		public static class VERSION
		{
			public static string Codename => "REL";
			public static string Release => "9";
			public static int Sdk => 28;
		}
	}

	public static class SystemClock
	{
		static readonly System.Diagnostics.Stopwatch Started = System.Diagnostics.Stopwatch.StartNew();

		public static long UptimeMillis() => Started.ElapsedMilliseconds;
	}

	public static class Environment
	{
		public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(App.Host.ExternalDir);
	}

	public static class Process
	{
		public static int MyPid() => System.Environment.ProcessId;

		/// <summary>Ends the device.</summary>
		public static void KillProcess(int pid) => App.Host.Exit();
	}
}

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
		}
	}

	public static class Resource
	{
		public static class Id
		{
			public const int Home = 16908332;
		}

		public static class Attribute
		{
			public const int StateEnabled = 16842910;
			public const int StateChecked = 16842912;
		}
	}
}
