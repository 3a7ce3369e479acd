// Android stand-in: Android.Views - views kept in memory with their state, layout inflation from
// the app's layout XML, menus read from its menu XML, animations that apply their end state at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	public class View : Java.Lang.Object
	{
		public View(Context context)
		{
			Context = context;
		}

		public View(Context context, IAttributeSet attrs) : this(context)
		{
		}

		public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context)
		{
		}

		public Context Context { get; }

		public int Id { get; set; }

		public ViewStates Visibility { get; set; }

		public ViewGroup Parent { get; internal set; }

		public bool Selected { get; set; }

		public Color BackgroundColor { get; private set; } = Color.Transparent;

		/// <summary>
		/// Always 0 here, as is Width below, where Android gives the size found by layout.
		/// </summary>
		public int Height => 0;

		public int Width => 0;

		public IBinder WindowToken => new IBinder();

		internal bool Focused;

		public event EventHandler Click;

		public virtual bool PerformClick()
		{
			Click?.Invoke(this, EventArgs.Empty);
			return Click != null;
		}

		public void SetBackgroundColor(Color color)
		{
			BackgroundColor = color;
		}

		/// <summary>
		/// The resource is ignored and BackgroundColor stays as it was, where Android makes the
		/// resource the background.
		/// </summary>
		public void SetBackgroundResource(int resid)
		{
		}

		/// <summary>
		/// Every view accepts focus here and true is always returned; Android refuses a view that
		/// is not focusable and then returns false.
		/// </summary>
		public bool RequestFocus()
		{
			foreach (var view in Root.All())
				view.Focused = false;
			Focused = true;
			return true;
		}

		View Root => Parent == null ? this : Parent.Root;

		internal View FindFocus() => All().FirstOrDefault(p => p.Focused);

		public void StartAnimation(Android.Views.Animations.Animation animation)
		{
			animation.Finish(this);
		}

		public T FindViewById<T>(int id) where T : View => All().FirstOrDefault(p => p.Id == id) as T;

		/// <summary>This view and every view below it, depth first.</summary>
		internal virtual IEnumerable<View> All()
		{
			yield return this;
		}

		public static View Inflate(Context context, int resource, ViewGroup root) => new LayoutInflater(context).Inflate(resource, root);
	}

	public class ViewGroup : View
	{
		readonly List<View> _children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
		}

		public Android.Animation.LayoutTransition LayoutTransition { get; set; } = new Android.Animation.LayoutTransition();

		public int ChildCount => _children.Count;

		public View GetChildAt(int index) => _children[index];

		public virtual void AddView(View child)
		{
			// Android throws when the child already has a parent; this stub adds it anyway and
			// reassigns Parent while the old group still lists it.
			child.Parent = this;
			_children.Add(child);
		}

		internal override IEnumerable<View> All()
		{
			yield return this;
			foreach (var child in _children.ToList())
				foreach (var view in child.All())
					yield return view;
		}
	}

	public class IBinder : Java.Lang.Object
	{
	}

	public class KeyEvent : Java.Lang.Object
	{
	}

	/// <summary>Builds views from the app's layout XML.</summary>
	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context _context;

		public LayoutInflater(Context context)
		{
			_context = context;
		}

		public View Inflate(int resource, ViewGroup root)
		{
			var view = Create(App.Host.LoadResource("layout", "Layout", resource));
			if (root == null)
				return view;
			root.AddView(view);
			return root;
		}

		View Create(XElement element)
		{
			var attrs = new XmlAttributeSet(element);
			var view = (View)Activator.CreateInstance(ViewType(element.Name.LocalName), _context, attrs);
			var id = attrs.GetAttributeValue("id");
			if (id != null)
				view.Id = App.Host.ResourceId("Id", id.Substring(id.IndexOf('/') + 1));
			// Of the layout attributes only id, visibility, text, hint and checked are applied;
			// Android applies all the others too, such as sizes and colours.
			switch (attrs.GetAttributeValue("visibility"))
			{
				case "invisible":
					view.Visibility = ViewStates.Invisible;
					break;
				case "gone":
					view.Visibility = ViewStates.Gone;
					break;
			}
			if (view is Android.Widget.TextView text)
			{
				if (attrs.GetAttributeValue("text") != null)
					text.Text = attrs.GetAttributeValue("text");
				if (attrs.GetAttributeValue("hint") != null)
					text.Hint = attrs.GetAttributeValue("hint");
			}
			if (view is Android.Widget.CompoundButton button)
				button.Checked = attrs.GetAttributeValue("checked") == "true";
			foreach (var child in element.Elements())
				((ViewGroup)view).AddView(Create(child));
			return view;
		}

		/// <summary>A stand-in widget by its simple or support-library name, or an app control by its full name.</summary>
		static Type ViewType(string name)
		{
			var type = App.Host.AppAssembly.GetType(name, false, true);
			if (type != null)
				return type;
			var simple = name.Substring(name.LastIndexOf('.') + 1);
			return typeof(View).Assembly.GetTypes().Where(p => p.Name == simple && typeof(View).IsAssignableFrom(p))
				.OrderBy(p => p.Namespace == "Android.Widget" || p.Namespace == "Android.Views" ? 0 : 1)
				.First(p => !name.Contains('.') || name.Equals(p.FullName, StringComparison.OrdinalIgnoreCase) || Namespaced(name) == p.FullName);
		}

		/// <summary>"android.support.v7.widget.CardView" as its .NET name "Android.Support.V7.Widget.CardView".</summary>
		static string Namespaced(string name) =>
			string.Join(".", name.Split('.').Select(p => char.ToUpperInvariant(p[0]) + p.Substring(1)));
	}

	internal class XmlAttributeSet : Java.Lang.Object, IAttributeSet
	{
		readonly XElement _element;

		public XmlAttributeSet(XElement element)
		{
			_element = element;
		}

		public string GetAttributeValue(string name) => (string)_element.Attribute(App.Host.AndroidNs + name);
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		string Title { get; }
		bool IsVisible { get; }
		IMenuItem SetVisible(bool visible);
		IMenuItem SetTitle(string title);
	}

	public interface IMenu
	{
		int Size();
		IMenuItem FindItem(int id);
		IMenuItem GetItem(int index);
	}

	internal class MenuItem : Java.Lang.Object, IMenuItem
	{
		public int ItemId { get; set; }
		public string Title { get; set; }
		public bool IsVisible { get; set; } = true;

		public IMenuItem SetVisible(bool visible)
		{
			IsVisible = visible;
			return this;
		}

		public IMenuItem SetTitle(string title)
		{
			Title = title;
			return this;
		}
	}

	internal class Menu : Java.Lang.Object, IMenu
	{
		public readonly List<MenuItem> Items = new List<MenuItem>();

		public int Size() => Items.Count;

		public IMenuItem FindItem(int id) => Items.FirstOrDefault(p => p.ItemId == id);

		public IMenuItem GetItem(int index) => Items[index];
	}

	public class MenuInflater : Java.Lang.Object
	{
		/// <summary>Adds the items of the app's menu XML: ids, titles and visibility.</summary>
		public void Inflate(int menuRes, IMenu menu)
		{
			foreach (var item in App.Host.LoadResource("menu", "Menu", menuRes).Descendants("item"))
			{
				var id = (string)item.Attribute(App.Host.AndroidNs + "id");
				((Menu)menu).Items.Add(new MenuItem
				{
					ItemId = App.Host.ResourceId("Id", id.Substring(id.IndexOf('/') + 1)),
					Title = (string)item.Attribute(App.Host.AndroidNs + "title"),
					IsVisible = (string)item.Attribute(App.Host.AndroidNs + "visible") != "false"
				});
			}
		}
	}
}

namespace Android.Views.Animations
{
	public class Transformation : Java.Lang.Object
	{
	}

	/// <summary>An animation applies its end state as soon as it starts.</summary>
	public class Animation : Java.Lang.Object
	{
		public long Duration { get; set; }

		public bool FillAfter { get; set; }

		protected virtual void ApplyTransformation(float interpolatedTime, Transformation t)
		{
		}

		internal void Finish(View view) => ApplyTransformation(1f, new Transformation());
	}

	public class TranslateAnimation : Animation
	{
		/// <summary>
		/// The deltas are ignored, and since ApplyTransformation is left empty the view never
		/// moves, where Android translates it.
		/// </summary>
		public TranslateAnimation(float fromXDelta, float toXDelta, float fromYDelta, float toYDelta)
		{
		}
	}
}

namespace Android.Views.InputMethods
{
	public enum HideSoftInputFlags
	{
		None = 0
	}

	public enum ShowFlags
	{
		Implicit = 1
	}

	public enum ImeAction
	{
		Done = 6
	}

	/// <summary>There is no soft keyboard: showing and hiding it does nothing.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;

		public bool ShowSoftInput(View view, ShowFlags flags) => true;
	}
}

namespace Android.Util
{
	public interface IAttributeSet
	{
	}
}

namespace Android.Animation
{
	public enum LayoutTransitionType
	{
		Changing = 4
	}

	public class LayoutTransition : Java.Lang.Object
	{
		/// <summary>
		/// Does nothing in this stub, where Android animates the chosen kind of layout change.
		/// </summary>
		public void EnableTransitionType(LayoutTransitionType transitionType)
		{
		}
	}
}
