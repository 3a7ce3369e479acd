using System;
using System.Collections.Generic;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;

namespace Elvevik.Utility
{
	/// <summary>
	/// A floating action button that opens a menu of further buttons, each with a label, over an
	/// overlay. The main button opens and closes the menu, a tap on the overlay closes it, and a
	/// menu button closes it and reports itself through OnFabClicked.
	/// </summary>
	public class FabMenuManager
	{
		private readonly FrameLayout _overlay;
		private readonly List<Tuple<FloatingActionButton, TextView>> _menuFabs = new List<Tuple<FloatingActionButton, TextView>>();

		public event EventHandler<FloatingActionButton> OnFabClicked;

		public FabMenuManager(FloatingActionButton mainFab, FrameLayout overlay)
		{
			_overlay = overlay;
			mainFab.Click += (s, e) => ShowFabMenu(!IsFabMenuOpen);
			_overlay.Click += (s, e) => CloseFabMenu();
			ShowFabMenu(false);
		}

		public bool IsFabMenuOpen { get; private set; }

		public void AddMenuFab(FloatingActionButton fab, TextView label)
		{
			_menuFabs.Add(Tuple.Create(fab, label));
			fab.Click += (s, e) =>
			{
				CloseFabMenu();
				OnFabClicked?.Invoke(this, fab);
			};
			ShowFabMenu(IsFabMenuOpen);
		}

		public void CloseFabMenu()
		{
			ShowFabMenu(false);
		}

		private void ShowFabMenu(bool open)
		{
			IsFabMenuOpen = open;
			var visibility = open ? ViewStates.Visible : ViewStates.Gone;
			_overlay.Visibility = visibility;
			foreach (var menuFab in _menuFabs)
			{
				menuFab.Item1.Visibility = visibility;
				menuFab.Item2.Visibility = visibility;
			}
		}
	}
}
