// Android stand-in: text-to-speech (what is said is printed), connectivity (always connected) and
// the PhotoView binding (an ImageView).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Util;

namespace Android.Speech.Tts
{
	public enum OperationResult
	{
		Success = 0
	}

	public enum LanguageAvailableResult
	{
		Available = 0
	}

	public enum QueueMode
	{
		Flush = 0
	}

	public class TextToSpeech : Java.Lang.Object
	{
		public interface IOnInitListener
		{
			void OnInit(OperationResult status);
		}

		public TextToSpeech(Context context, IOnInitListener listener)
		{
			Android.App.Host.Loop.PostDelayed(() => listener.OnInit(OperationResult.Success), 0);
		}

		public LanguageAvailableResult IsLanguageAvailable(Java.Util.Locale loc) => LanguageAvailableResult.Available;

		public LanguageAvailableResult SetLanguage(Java.Util.Locale loc) => LanguageAvailableResult.Available;

		public OperationResult Speak(string text, QueueMode queueMode, IDictionary<string, string> @params)
		{
			Android.App.Host.Say("says", text);
			return OperationResult.Success;
		}
	}
}

namespace Android.Net
{
	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnected => true;
	}

	/// <summary>The device's network is always connected.</summary>
	public class ConnectivityManager : Java.Lang.Object
	{
		public NetworkInfo ActiveNetworkInfo => new NetworkInfo();
	}
}

namespace ImageViews.Photo
{
	public class PhotoView : Android.Widget.ImageView
	{
		public PhotoView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}
}
