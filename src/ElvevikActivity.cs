/*
 * Base activity for the app's screens, offering text-to-speech, keyboard hiding, a status banner,
 * a progress bar and a gradient action bar. The view helpers look up fixed resource ids, so a
 * layout that lacks them still works. Without the banner view, status messages appear as a toast.
 * Without the progress bar, the call does nothing. Speech happens only after InitializeTTS has
 * created the engine.
 */
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Speech.Tts;
using Android.Support.V7.App;
using Android.Views;
using Android.Views.Animations;
using Android.Views.InputMethods;
using Android.Widget;
using Java.Lang;
using Java.Util;
using Elvevik.Utility;
using Android.Graphics.Drawables;

namespace Elvevik
{
	public class ElvevikActivity : AppCompatActivity, TextToSpeech.IOnInitListener
	{
		public enum StatusMessageType
		{
			Informational,
			Warning,
			Success,
			Failure
		}

		public TextToSpeech _tts;
		protected int _busyLevel;

		public static Color StandardBlue
		{
			get
			{
				return Color.Rgb(22, 96, 187);
			}
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public void OnInit([GeneratedEnum]Android.Speech.Tts.OperationResult status)
		{
			// NOP for the time being
		}

		/// <summary>
		/// Passes this activity as the init listener. Say does nothing until this method has run.
		/// </summary>
		protected void InitializeTTS()
		{
			_tts = new TextToSpeech(this, this);
		}
		/// <summary>
		/// Language names not listed fall to the default, en-US. If the locale is unavailable, a
		/// toast is shown and the text is still spoken in the engine's current language.
		/// QueueMode.Flush drops any speech still queued.
		/// </summary>
		protected void Say(string text, string language = "English")
		{
			if (_tts != null)
			{
				var locale = new Locale("en", "US");
				switch (language)
				{
					default:
					case "English":
						locale = new Locale("en", "US");
						break;
					case "French":
						locale = new Locale("fr", "FR");
						break;
					case "German":
						locale = new Locale("de", "DE");
						break;
					case "Italian":
						locale = new Locale("it", "IT");
						break;
				}
				// Available, CountryAvailable and CountryVarAvailable all mean the language can be
				// set.
				if (_tts.IsLanguageAvailable(locale) >= LanguageAvailableResult.Available)
				{
					_tts.SetLanguage(locale);
				}
				else
				{
					Toast.MakeText(this, $"TTS locale {locale} not available.", ToastLength.Short).Show();
				}
				_tts.Speak(text, QueueMode.Flush, null);
			}
		}
		protected void HideKeyboard()
		{
			var im = (InputMethodManager)GetSystemService(InputMethodService);
			var focusedView = CurrentFocus;
			// When no view has focus, a new view stands in so the call still has a view to take a
			// window token from.
			if (focusedView == null)
			{
				focusedView = new View(this);
			}
			im.HideSoftInputFromWindow(focusedView.WindowToken, HideSoftInputFlags.None);
		}

		protected void ShowStatusMessage(StatusMessageType msgType, string message)
		{
			var tv = FindViewById<TextView>(Resource.Id.textViewMessageStatus);
			if (tv == null)
			{
				Toast.MakeText(this, message, ToastLength.Short).Show();
				return;
			}

			tv.SetTextColor(Color.Black);
			switch (msgType)
			{
				case StatusMessageType.Informational:
					tv.SetBackgroundColor(Color.LightBlue);
					break;
				case StatusMessageType.Success:
					tv.SetBackgroundColor(ColorHelper.Green);
					tv.SetTextColor(Color.White);
					break;
				case StatusMessageType.Warning:
					tv.SetBackgroundColor(ColorHelper.Yellow);
					break;
				case StatusMessageType.Failure:
					tv.SetBackgroundColor(Color.ParseColor("#E0462D"));
					tv.SetTextColor(Color.White);
					break;
			}

			tv.Visibility = ViewStates.Visible;

			// Repeating the same text updates the colours and visibility but does not run the
			// animation again.
			if (tv.Text == message)
			{
				return;
			}

			tv.Text = message;

			// Slides the banner up from one banner-height below to its final place over 200 ms.
			// FillAfter keeps it at the end position.
			var animation = new TranslateAnimation(0, 0, tv.Height, 0);
			animation.Duration = 200;
			animation.FillAfter = true;
			tv.StartAnimation(animation);
		}

		protected void HideStatusMessage()
		{
			var tv = FindViewById<TextView>(Resource.Id.textViewMessageStatus);
			if (tv != null)
			{
				tv.Text = string.Empty;
				tv.SetBackgroundColor(Color.Transparent);
				// Gone frees the banner's layout space.
				tv.Visibility = ViewStates.Gone;
			}
		}

		protected void ShowProgressBar(bool show)
		{
			var pb = FindViewById<ProgressBar>(Resource.Id.progressBar);
			if (pb != null)
			{
				// Invisible keeps the bar's layout space, so the surrounding views do not shift.
				pb.Visibility = show ? ViewStates.Visible : ViewStates.Invisible;
			}
		}

		protected void SetGradientActionBar(Color colorTop, Color colorMiddle, Color colorBottom)
		{
			var gradientDrawable = new GradientDrawable();

			gradientDrawable.SetOrientation(GradientDrawable.Orientation.TopBottom);
			// The colours run from top to bottom in the order given.
			gradientDrawable.SetColors(new int[] { colorTop, colorMiddle, colorBottom });

			this.SupportActionBar.SetBackgroundDrawable(gradientDrawable);
		}
	}
}
