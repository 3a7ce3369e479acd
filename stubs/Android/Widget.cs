// Android stand-in: Android.Widget - the widgets the app's layouts hold, lists with adapters, toasts.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public class TextView : View
	{
		string _text = string.Empty;

		public TextView(Context context) : base(context)
		{
		}

		public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		public interface IOnEditorActionListener
		{
			bool OnEditorAction(TextView v, Android.Views.InputMethods.ImeAction actionId, KeyEvent e);
		}

		public event EventHandler<TextChangedEventArgs> TextChanged;

		public string Text
		{
			get => _text;
			set
			{
				var old = _text;
				_text = value ?? string.Empty;
				// Setting the same text raises no TextChanged here, whereas Android's setText
				// notifies its watchers even then.
				if (old != _text)
					TextChanged?.Invoke(this, new TextChangedEventArgs(_text));
			}
		}

		public string Hint { get; set; }

		public Color TextColor { get; private set; } = Color.Black;

		public Typeface Typeface { get; set; }

		public PaintFlags PaintFlags { get; set; }

		/// <summary>
		/// A new Paint on each read, so anything set on it is lost, where Android returns the
		/// view's own paint.
		/// </summary>
		public Paint Paint => new Paint();

		/// <summary>
		/// The width is ignored here; Android fixes the view's width to it.
		/// </summary>
		public void SetWidth(int pixels)
		{
		}

		internal IOnEditorActionListener EditorActionListener { get; private set; }

		public void SetTextColor(Color color)
		{
			TextColor = color;
		}

		public void SetOnEditorActionListener(IOnEditorActionListener listener)
		{
			EditorActionListener = listener;
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context)
		{
		}

		public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context)
		{
		}

		public Button(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public abstract class CompoundButton : Button
	{
		protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public bool Checked { get; set; }

		/// <summary>A tap toggles the box before the click listeners hear of it, as on Android.</summary>
		public override bool PerformClick()
		{
			Checked = !Checked;
			return base.PerformClick();
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class Switch : CompoundButton
	{
		public Switch(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context)
		{
		}

		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		/// <summary>The picture shown, kept so the phone can tell that one is there.</summary>
		public Bitmap Bitmap { get; private set; }

		public void SetImageBitmap(Bitmap bm)
		{
			Bitmap = bm;
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		/// <summary>
		/// No clamping to 0 through Max here, where Android keeps progress inside its range, so 150
		/// with Max 100 stays 150.
		/// </summary>
		public int Progress { get; set; }

		public int Max { get; set; } = 100;
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context)
		{
		}

		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context)
		{
		}

		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context)
		{
		}

		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}
	}

	public class TableLayout : LinearLayout
	{
		public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class TableRow : LinearLayout
	{
		public TableRow(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public interface IListAdapter
	{
		int Count { get; }
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		internal event Action Changed;

		public abstract int Count { get; }

		public abstract Java.Lang.Object GetItem(int position);

		public abstract long GetItemId(int position);

		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public void NotifyDataSetChanged() => Changed?.Invoke();
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public interface IOnItemClickListener
		{
			void OnItemClick(AdapterView parent, View view, int position, long id);
		}

		public IOnItemClickListener OnItemClickListener { get; set; }
	}

	/// <summary>Asks its adapter for every row when it gets the adapter and after each change.</summary>
	public class ListView : AdapterView
	{
		IListAdapter _adapter;

		public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		internal List<View> Rows { get; } = new List<View>();

		public IListAdapter Adapter
		{
			get => _adapter;
			set
			{
				if (_adapter is BaseAdapter old)
					old.Changed -= Refresh;
				_adapter = value;
				if (_adapter is BaseAdapter adapter)
					adapter.Changed += Refresh;
				Refresh();
			}
		}

		public int FirstVisiblePosition { get; private set; }

		public void SetSelection(int position)
		{
			FirstVisiblePosition = position;
		}

		void Refresh()
		{
			Rows.Clear();
			for (var i = 0; _adapter != null && i < _adapter.Count; i++)
			{
				// convertView is always null, so the adapter makes a fresh row every time, where
				// Android hands back recycled rows for reuse.
				var row = _adapter.GetView(i, null, this);
				row.Parent = this;
				Rows.Add(row);
			}
			if (FirstVisiblePosition >= Rows.Count)
				FirstVisiblePosition = Math.Max(0, Rows.Count - 1);
		}

		/// <summary>A tap on a row.</summary>
		internal void ClickRow(int position) =>
			OnItemClickListener?.OnItemClick(this, Rows[position], position, _adapter.GetItemId(position));
	}

	public enum ToastLength
	{
		Short = 0,
		Long = 1
	}

	public class Toast : Java.Lang.Object
	{
		readonly string _text;

		Toast(string text)
		{
			_text = text;
		}

		/// <summary>
		/// The context and duration are ignored; only the text goes to the host, and only when Show
		/// is called.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

		public void Show() => App.Host.Say("toast", _text);
	}
}

namespace Android.Text
{
	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(string text)
		{
			Text = text;
		}

		public string Text { get; }
	}
}
