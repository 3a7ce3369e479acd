// Android stand-in: the Android Support libraries the app calls - AppCompatActivity and its action
// bar, the design widgets, CardView, SwipeRefreshLayout, permission checks and transitions.
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.App
{
	public class ActionBar : Java.Lang.Object
	{
		readonly Activity _activity;

		internal ActionBar(Activity activity)
		{
			_activity = activity;
		}

		public string Title
		{
			get => _activity.Title;
			set => _activity.Title = value;
		}

		public string Subtitle
		{
			get => _activity.Subtitle;
			set => _activity.Subtitle = value;
		}

		internal bool Hidden { get; private set; }

		public void Hide() => Hidden = true;

		/// <summary>
		/// This and the two setters below do nothing in this stub, where Android changes the bar's
		/// background and its home and up buttons.
		/// </summary>
		public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d)
		{
		}

		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
		{
		}

		public void SetDisplayShowHomeEnabled(bool showHome)
		{
		}
	}

	public class AppCompatActivity : Activity
	{
		ActionBar _actionBar;

		public ActionBar SupportActionBar => _actionBar ??= new ActionBar(this);
	}
}

namespace Android.Support.V7.Widget
{
	public class CardView : FrameLayout
	{
		public CardView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}
}

namespace Android.Support.V4.Widget
{
	public class SwipeRefreshLayout : ViewGroup
	{
		public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public interface IOnRefreshListener
		{
			void OnRefresh();
		}

		internal IOnRefreshListener RefreshListener { get; private set; }

		public bool Refreshing { get; set; }

		public void SetOnRefreshListener(IOnRefreshListener listener)
		{
			RefreshListener = listener;
		}
	}
}

namespace Android.Support.V4.Content
{
	public static class ContextCompat
	{
		/// <summary>Answers from the permissions granted on this device.</summary>
		public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) =>
			Android.App.Host.IsGranted(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
	}
}

namespace Android.Support.V4.App
{
	public static class ActivityCompat
	{
		/// <summary>Shows the system's prompt; its answer goes to OnRequestPermissionsResult.</summary>
		public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
		{
			void Answer(Android.Content.PM.Permission result)
			{
				if (result == Android.Content.PM.Permission.Granted)
					foreach (var permission in permissions)
						Android.App.Host.Grant(permission);
				Android.App.Host.Dialog = null;
				activity.OnRequestPermissionsResult(requestCode, permissions, Array.ConvertAll(permissions, p => result));
			}

			// One answer here grants or denies every requested permission together, where Android
			// asks about each permission group in turn.
			Android.App.Host.Dialog = new OpenDialog
			{
				Title = "System",
				Message = $"Allow Elvevik to {string.Join(", ", permissions)}?",
				Positive = "Allow",
				Negative = "Deny",
				Cancelable = false,
				OnPositive = () => Answer(Android.Content.PM.Permission.Granted),
				OnNegative = () => Answer(Android.Content.PM.Permission.Denied)
			};
		}
	}
}

namespace Android.Support.Design.Widget
{
	public class FloatingActionButton : ImageButton
	{
		public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ColorStateList BackgroundTintList { get; set; }
	}

	/// <summary>A bar of tabs from a menu; selecting one calls its listener.</summary>
	public class BottomNavigationView : FrameLayout
	{
		public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public interface IOnNavigationItemSelectedListener
		{
			bool OnNavigationItemSelected(IMenuItem item);
		}

		internal IOnNavigationItemSelectedListener Listener { get; private set; }

		public IMenu Menu { get; } = new Menu();

		public ColorStateList ItemTextColor { get; set; }

		public ColorStateList ItemIconTintList { get; set; }

		public void InflateMenu(int resId) => new MenuInflater().Inflate(resId, Menu);

		public void SetOnNavigationItemSelectedListener(IOnNavigationItemSelectedListener listener)
		{
			Listener = listener;
		}
	}
}

namespace Android.Support.Transitions
{
	public static class TransitionManager
	{
		/// <summary>
		/// Nothing is recorded or animated here; Android animates the next layout change under
		/// sceneRoot.
		/// </summary>
		public static void BeginDelayedTransition(ViewGroup sceneRoot)
		{
		}
	}
}
