// Android stand-in: the part of the Android host that runs the app - the UI thread's loop, the
// activity back stack, dialogs, toasts and speech, the device's folders and granted permissions.
// The phone (stubs/Device) drives it; nothing here is Android API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Linq;
using Android.Runtime;

[assembly: InternalsVisibleTo("Device")]
[assembly: InternalsVisibleTo("Elvevik.Tests")]

namespace Android.App
{
	/// <summary>The UI thread's message loop and its SynchronizationContext.</summary>
	internal sealed class UiLoop : SynchronizationContext
	{
		readonly object _lock = new object();
		readonly List<(DateTime Due, long Seq, Action Work)> _queue = new List<(DateTime, long, Action)>();
		readonly AutoResetEvent _signal = new AutoResetEvent(false);
		long _seq;

		public Thread Thread { get; set; }

		public override void Post(SendOrPostCallback d, object state) => PostDelayed(() => d(state), 0);

		public override void Send(SendOrPostCallback d, object state)
		{
			if (Thread.CurrentThread == Thread)
			{
				d(state);
				return;
			}
			using (var done = new ManualResetEventSlim())
			{
				Post(s => { try { d(s); } finally { done.Set(); } }, state);
				done.Wait();
			}
		}

		public override SynchronizationContext CreateCopy() => this;

		public void PostDelayed(Action work, int ms)
		{
			lock (_lock)
				_queue.Add((DateTime.UtcNow.AddMilliseconds(ms), _seq++, work));
			_signal.Set();
		}

		Action TakeDue()
		{
			lock (_lock)
			{
				var now = DateTime.UtcNow;
				var due = _queue.Where(p => p.Due <= now).OrderBy(p => p.Due).ThenBy(p => p.Seq).ToList();
				if (due.Count == 0)
					return null;
				_queue.Remove(due[0]);
				return due[0].Work;
			}
		}

		/// <summary>Runs the loop for the given time, or only what is due now when it is 0.</summary>
		public void Run(int ms)
		{
			var end = DateTime.UtcNow.AddMilliseconds(ms);
			while (!Host.Exited)
			{
				var work = TakeDue();
				if (work != null)
				{
					Host.RunGuarded(work);
					continue;
				}
				var left = end - DateTime.UtcNow;
				if (left <= TimeSpan.Zero)
					return;
				_signal.WaitOne(left < TimeSpan.FromMilliseconds(20) ? left : TimeSpan.FromMilliseconds(20));
			}
		}
	}

	/// <summary>A dialog on the screen: an AlertDialog, or the system's permission prompt.</summary>
	internal sealed class OpenDialog
	{
		public string Title;
		public string Message;
		public string Positive;
		public string Negative;
		public Action OnPositive;
		public Action OnNegative;
		public bool Cancelable = true;
	}

	/// <summary>The device's state and the host's side of the app's lifecycle.</summary>
	internal static class Host
	{
		public static UiLoop Loop { get; private set; }
		public static string DataDir { get; private set; }
		public static Assembly AppAssembly { get; private set; }
		public static string AppDir { get; private set; }
		public static Application Application { get; private set; }
		public static readonly List<Activity> Activities = new List<Activity>();
		public static OpenDialog Dialog { get; set; }
		public static readonly List<string> Output = new List<string>();
		public static bool Exited { get; private set; }
		public static Exception Crash { get; private set; }

		public static string FilesDir => Folder("files");
		public static string ExternalDir => Folder("sdcard");

		public static Activity Top => Activities.LastOrDefault();

		static string Folder(string name)
		{
			var path = Path.Combine(DataDir, name);
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>Boots the app found in the given assembly: its [Application] class, then its launcher activity.</summary>
		public static void Boot(Assembly app, string dataDir)
		{
			AppAssembly = app;
			AppDir = Path.GetDirectoryName(app.Location);
			DataDir = Path.GetFullPath(dataDir);
			Directory.CreateDirectory(DataDir);
			Activities.Clear();
			Output.Clear();
			Dialog = null;
			Exited = false;
			Crash = null;
			AndroidEnvironment.Reset();
			Loop = new UiLoop { Thread = Thread.CurrentThread };
			SynchronizationContext.SetSynchronizationContext(Loop);

			var types = app.GetTypes();
			var appType = types.FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null) ?? typeof(Application);
			var launcher = types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			RunGuarded(() =>
			{
				Application = (Application)Activator.CreateInstance(appType, true);
				Application.SetContext(Application);
				Application.OnCreate();
			});
			StartActivity(null, new Android.Content.Intent(Application, launcher), -1);
			Loop.Run(0);
		}

		/// <summary>Runs UI-thread work; an exception goes to the app's handler, or ends the device.</summary>
		public static void RunGuarded(Action work)
		{
			try
			{
				work();
			}
			catch (Exception ex)
			{
				if (ex is TargetInvocationException && ex.InnerException != null)
					ex = ex.InnerException;
				if (!AndroidEnvironment.Raise(ex))
				{
					Crash = ex;
					Exited = true;
				}
			}
		}

		public static void Exit()
		{
			Exited = true;
		}

		public static void StartActivity(Activity caller, Android.Content.Intent intent, int requestCode)
		{
			Loop.PostDelayed(() =>
			{
				var activity = (Activity)Activator.CreateInstance(intent.ComponentType, true);
				activity.Caller = caller;
				activity.RequestCode = requestCode;
				activity.Intent = intent;
				activity.Title = intent.ComponentType.GetCustomAttribute<ActivityAttribute>()?.Label;
				Activities.Add(activity);
				activity.PerformCreate();
				if (!activity.IsFinishing)
				{
					activity.PerformStart();
					activity.PerformCreateOptionsMenu();
				}
			}, 0);
		}

		public static void Finish(Activity activity)
		{
			Loop.PostDelayed(() =>
			{
				var wasTop = activity == Top;
				if (!Activities.Remove(activity))
					return;
				if (!wasTop || Top == null)
					return;
				if (activity.RequestCode >= 0 && activity.Caller == Top)
					Top.PerformActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
				if (Top != null)
					Top.PerformStart();
			}, 0);
		}

		public static void FinishTask()
		{
			foreach (var activity in Activities.ToList())
				activity.IsFinishing = true;
			Activities.Clear();
		}

		public static void Say(string kind, string text)
		{
			Output.Add($"{kind}: {text}");
		}

		// ---- permissions granted on this device, kept in its data folder

		static string PermissionsFile => Path.Combine(DataDir, "permissions.txt");

		public static bool IsGranted(string permission) =>
			File.Exists(PermissionsFile) && File.ReadAllLines(PermissionsFile).Contains(permission);

		public static void Grant(string permission)
		{
			if (!IsGranted(permission))
				File.AppendAllLines(PermissionsFile, new[] { permission });
		}

		// ---- the app's files: manifest, resources, assets

		static XDocument _manifest;

		public static XDocument Manifest => _manifest ??= XDocument.Load(Path.Combine(AppDir, "Properties", "AndroidManifest.xml"));

		public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

		/// <summary>A nested class of the app's resource class (Id, Layout...), through its ResourceDesignerAttribute.</summary>
		static Type ResourceClass(string kind) =>
			AppAssembly.GetType(AppAssembly.GetCustomAttribute<ResourceDesignerAttribute>().FullName + "+" + kind);

		/// <summary>The name of a resource constant.</summary>
		public static string ResourceName(string kind, int id) =>
			ResourceClass(kind)?.GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id)?.Name;

		public static int ResourceId(string kind, string name)
		{
			var field = ResourceClass(kind)?.GetField(name);
			return field == null ? 0 : (int)field.GetRawConstantValue();
		}

		public static XElement LoadResource(string folder, string kind, int id)
		{
			var name = ResourceName(kind, id) ?? throw new InvalidOperationException($"No {kind} resource 0x{id:x8}.");
			return XDocument.Load(Path.Combine(AppDir, "Resources", folder, name + ".xml")).Root;
		}
	}
}
