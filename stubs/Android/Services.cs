// Android stand-in: text-to-speech (a few voices; what is said is printed), connectivity (always
// connected) and the PhotoView binding (an ImageView).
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
		NotSupported = -2,
		Available = 0,
		CountryAvailable = 1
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

		/// <summary>The voices on this device.</summary>
		static readonly string[] Voices = { "en_US", "en_GB", "fr_FR", "de_DE", "it_IT" };

		/// <summary>A voice of the locale's language and country, or only of its language, or none.</summary>
		public LanguageAvailableResult IsLanguageAvailable(Java.Util.Locale loc) =>
			Array.IndexOf(Voices, loc.ToString()) >= 0 ? LanguageAvailableResult.CountryAvailable :
			Array.Exists(Voices, p => p.StartsWith(loc.Language + "_")) ? LanguageAvailableResult.Available : LanguageAvailableResult.NotSupported;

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
