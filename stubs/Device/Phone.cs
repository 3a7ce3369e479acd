// The phone: plays the Android host's part for the app (through the stand-in in stubs/Android),
// takes the typed commands of shared/DESIGN.md and prints the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Support.Design.Widget;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;

namespace Device
{
	public class Phone
	{
		/// <summary>Starts the app on a device whose files live in dataDir.</summary>
		public Phone(string dataDir)
		{
			Host.Boot(typeof(Elvevik.ElvevikApp).Assembly, dataDir);
		}

		public bool Ended => Host.Exited;

		/// <summary>The exception that ended the app, when no handler took it.</summary>
		public Exception Crash => Host.Crash;

		/// <summary>Runs one command line and returns the screen after it.</summary>
		public string Do(string line)
		{
			var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return Screen();
			var command = words[0];
			var arg = words.Length > 1 ? words[1] : null;
			var rest = words.Length > 2 ? words[2] : string.Empty;
			if (command == "wait")
				Host.Loop.Run(int.Parse(arg));
			PhoneException error = null;
			if (command != "wait" && command != "show" && command != "quit")
				Host.RunGuarded(() =>
				{
					try
					{
						Run(command, arg, rest);
					}
					catch (PhoneException ex)
					{
						error = ex;
					}
				});
			Host.Loop.Run(0);
			if (error != null)
				throw error;
			return Screen();
		}

		void Run(string command, string arg, string rest)
		{
			var activity = Host.Top;
			switch (command)
			{
				case "tap":
					Find<View>(arg).PerformClick();
					break;
				case "type":
					var view = Find<View>(arg);
					// The whole text replaces the field's text in one step, whereas a device
					// keyboard would enter it key by key.
					var edit = view as TextView ?? Visible(view).OfType<EditText>().First();
					edit.Text = rest;
					break;
				case "item":
					var list = Find<ListView>(arg);
					var row = int.Parse(rest);
					if (row < 0 || row >= list.Rows.Count)
						throw new PhoneException($"{arg} has no row {row}.");
					list.ClickRow(row);
					break;
				case "menu":
					var item = activity.OptionsMenu.FindItem(Host.ResourceId("Id", arg));
					if (item == null || !item.IsVisible)
						throw new PhoneException($"No menu item {arg}.");
					activity.OnOptionsItemSelected(item);
					break;
				case "up":
					activity.OnOptionsItemSelected(new MenuItem { ItemId = Android.Resource.Id.Home });
					break;
				case "nav":
					var bar = Find<BottomNavigationView>(arg);
					var navItem = bar.Menu.FindItem(Host.ResourceId("Id", rest)) ?? throw new PhoneException($"{arg} has no item {rest}.");
					// The listener's result is dropped, and nothing here marks the item checked;
					// on Android a true result from this listener also selects the item in the
					// bar.
					bar.Listener.OnNavigationItemSelected(navItem);
					break;
				case "swipe":
					// Only the listener is called; on Android a user's pull also puts the layout
					// into its refreshing state and shows the spinner before the listener runs.
					Find<SwipeRefreshLayout>(arg).RefreshListener.OnRefresh();
					break;
				case "button":
					var dialog = Host.Dialog ?? throw new PhoneException("No dialog is open.");
					Host.Dialog = null;
					(arg == "positive" ? dialog.OnPositive : dialog.OnNegative)?.Invoke();
					break;
				case "back":
					activity.OnBackPressed();
					break;
				default:
					throw new PhoneException($"Unknown command {command}.");
			}
		}

		/// <summary>The first visible view of that id on the screen.</summary>
		public T Find<T>(string idName) where T : View
		{
			var id = Host.ResourceId("Id", idName);
			return Visible(Host.Top?.ContentView).OfType<T>().FirstOrDefault(p => p.Id == id && id != 0)
				?? throw new PhoneException($"No visible {typeof(T).Name} {idName} on the screen.");
		}

		/// <summary>The visible views below a view, list rows included, depth first.</summary>
		static IEnumerable<View> Visible(View view)
		{
			if (view == null || view.Visibility != ViewStates.Visible)
				yield break;
			yield return view;
			var children = view is ListView list ? list.Rows : view is ViewGroup group ? Enumerable.Range(0, group.ChildCount).Select(group.GetChildAt) : Enumerable.Empty<View>();
			foreach (var child in children.ToList())
				foreach (var descendant in Visible(child))
					yield return descendant;
		}

		public string Screen()
		{
			var sb = new StringBuilder();
			var activity = Host.Top;
			if (activity != null)
			{
				sb.AppendLine($"== {activity.Title}{(string.IsNullOrEmpty(activity.Subtitle) ? string.Empty : " - " + activity.Subtitle)} ==");
				var items = activity.OptionsMenu?.Items.Where(p => p.IsVisible).Select(p => Host.ResourceName("Id", p.ItemId)).ToList();
				if (items != null && items.Count > 0)
					sb.AppendLine("menu: " + string.Join(" ", items));
				Print(sb, activity.ContentView, 0);
			}
			var dialog = Host.Dialog;
			if (dialog != null)
				sb.AppendLine($"[dialog] {dialog.Title}: {dialog.Message} [{dialog.Positive}]{(dialog.Negative == null ? string.Empty : $" [{dialog.Negative}]")}");
			foreach (var said in Host.Output)
				sb.AppendLine(said);
			Host.Output.Clear();
			if (Host.Exited)
				sb.AppendLine(Host.Crash == null ? "(the app has ended)" : $"(the app crashed: {Host.Crash})");
			return sb.ToString();
		}

		static void Print(StringBuilder sb, View view, int depth)
		{
			if (view == null || view.Visibility != ViewStates.Visible)
				return;
			var name = Host.ResourceName("Id", view.Id);
			var line = Describe(view);
			if (name != null || line.Length > 0)
				sb.AppendLine($"{new string(' ', depth * 2)}{name ?? "-"} {view.GetType().Name}{line}");
			if (view is ListView list)
			{
				for (var i = 0; i < list.Rows.Count; i++)
				{
					var texts = Visible(list.Rows[i]).OfType<TextView>().Where(p => p.Text.Length > 0)
						.Select(p => p is CompoundButton c ? $"{p.Text}{(c.Checked ? " [x]" : " [ ]")}" : p.Text);
					var boxes = Visible(list.Rows[i]).OfType<CompoundButton>().Where(p => p.Text.Length == 0).Select(p => p.Checked ? "[x]" : "[ ]");
					sb.AppendLine($"{new string(' ', depth * 2 + 2)}[{i}] {string.Join(" | ", boxes.Concat(texts))}");
				}
				return;
			}
			if (view is ViewGroup group)
				for (var i = 0; i < group.ChildCount; i++)
					Print(sb, group.GetChildAt(i), depth + 1);
		}

		static string Describe(View view)
		{
			var sb = new StringBuilder();
			if (view is TextView text)
			{
				if (text.Text.Length > 0)
					sb.Append($" \"{text.Text.Replace("\n", "\\n")}\"");
				else if (!string.IsNullOrEmpty(text.Hint))
					sb.Append($" (hint \"{text.Hint}\")");
			}
			if (view is CompoundButton button)
				sb.Append(button.Checked ? " [x]" : " [ ]");
			if (view is ImageView image && image.Bitmap != null)
				sb.Append($" <picture {image.Bitmap.Width}x{image.Bitmap.Height}>");
			if (view is ProgressBar bar && view.Id != 0 && bar.Progress > 0)
				sb.Append($" {bar.Progress}/{bar.Max}");
			if (view is BottomNavigationView nav)
				sb.Append(" " + string.Join(" ", Enumerable.Range(0, nav.Menu.Size()).Select(i => nav.Menu.GetItem(i)).Where(p => p.IsVisible).Select(p => $"{Host.ResourceName("Id", p.ItemId)}=\"{p.Title}\"")));
			return sb.ToString();
		}
	}

	public class PhoneException : Exception
	{
		public PhoneException(string message) : base(message)
		{
		}
	}
}
