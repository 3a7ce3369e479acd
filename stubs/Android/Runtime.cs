// Android stand-in: Android.Runtime, the binding attributes and the unhandled-exception hook.
using System;

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer,
		TransferLocalRef,
		TransferGlobalRef
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}

	/// <summary>Names the app's resource class; the stand-in finds the layouts through it.</summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute(string fullName)
		{
			FullName = fullName;
		}

		public string FullName { get; }

		public bool IsApplication { get; set; }
	}

	public class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs(Exception exception)
		{
			Exception = exception;
		}

		public Exception Exception { get; }

		public bool Handled { get; set; }
	}

	public static class AndroidEnvironment
	{
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

		/// <summary>Raises the hook for an exception that escaped the UI thread; true when a handler took it.</summary>
		internal static bool Raise(Exception exception)
		{
			var e = new RaiseThrowableEventArgs(exception);
			UnhandledExceptionRaiser?.Invoke(null, e);
			return e.Handled;
		}

		internal static void Reset()
		{
			UnhandledExceptionRaiser = null;
		}
	}
}
