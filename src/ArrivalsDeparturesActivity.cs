/*
 * Shows the user's saved airports in a list and lets them open an airport's info, add airports
 * through two selection screens, or switch to a delete mode to remove several at once. OnCreate
 * builds the views and fills the list from ElvevikApp.Database, and OnResume builds the
 * floating-button menu whose buttons launch the selection screens. OnActivityResult reads the
 * chosen airport from a static property of the finished screen, stores it and reloads the list.
 * The _deleteMode flag is shared by item clicks, Back handling, the help labels and
 * ToggleDeleteMode. ToggleDeleteMode, AddAirport and DeleteSelectedAirports use the _menu cached
 * by OnPrepareOptionsMenu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Android.Speech;
using Android.Graphics.Drawables;
using Android.Content.PM;
using Android.Content.Res;
using Android.Views.InputMethods;

namespace Elvevik
{
	[Activity(Label = "Arrivals & Departures",
			  Theme = "@style/AppTheme",
			  ConfigurationChanges = ConfigChanges.Orientation,
			  ScreenOrientation = ScreenOrientation.Portrait)]
	public class ArrivalsDeparturesActivity : ElvevikActivity, AdapterView.IOnItemClickListener
	{
		AirportsAdapter _adapter;
		IMenu _menu;

		/// <summary>
		/// True while the list shows selection state; item clicks then toggle an airport's deletion
		/// flag instead of opening it.
		/// </summary>
		bool _deleteMode;

		/// <summary>
		/// Created in OnResume, not OnCreate, so OnBackPressed and ToggleDeleteMode rely on
		/// OnResume having run.
		/// </summary>
		Elvevik.Utility.FabMenuManager _fabMenuManager;

		RelativeLayout _layoutRoot;
		CheckBox _chkSelectAll;
		ListView _listViewAirports;
		TextView _lblNoAirports;
		TextView _lblOneAirport;

		FrameLayout _frameLayout;
		FloatingActionButton _fabAddAirport;

		FloatingActionButton _fabAddAirportEnterCode;
		TextView _lblAddAirportEnterCode;

		FloatingActionButton _fabAddAirportSearchCode;
		TextView _lblAddAirportSearchCode;

		FloatingActionButton _fabDeleteAirports;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SupportActionBar.SetBackgroundDrawable(new ColorDrawable(ElvevikApp.BackgroundColor));
			SetContentView(Resource.Layout.ArrivalsDepartures);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			SupportActionBar.SetDisplayShowHomeEnabled(true);

			InitializeTTS();
			InitializeView();
		}

		protected override void OnResume()
		{
			base.OnResume();

			// OnResume runs each time the activity returns to the foreground, so this check keeps
			// the manager and its click subscription to a single instance.
			if(_fabMenuManager == null)
			{
				_fabMenuManager = new Elvevik.Utility.FabMenuManager(_fabAddAirport, _frameLayout);
				_fabMenuManager.AddMenuFab(_fabAddAirportEnterCode, _lblAddAirportEnterCode);
				_fabMenuManager.AddMenuFab(_fabAddAirportSearchCode, _lblAddAirportSearchCode);

				_fabMenuManager.OnFabClicked += _fabMenuManager_OnFabClicked;
			}
		}

		public override bool OnPrepareOptionsMenu(IMenu menu)
		{
			_menu = menu;

			// OnPrepareOptionsMenu runs before each display of the menu, so the menu is inflated
			// only while it is still empty. The delete item starts hidden when there are no
			// airports.
			if (menu.Size() == 0)
			{
				MenuInflater.Inflate(Resource.Menu.actionbar_menu, menu);
				menu.FindItem(Resource.Id.menu_delete).SetVisible(_adapter.Count > 0);
			}

			return true;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					OnBackPressed();
					return true;
				// Uses break, not return, so the base handler still runs after the mode is
				// toggled.
				case Resource.Id.menu_delete:
					ToggleDeleteMode();
					break;
			}

			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// Results other than Ok are ignored. Codes 0 and 1 match the launches in
		/// _fabMenuManager_OnFabClicked, and each selection screen passes its choice through a
		/// static Airport property, not through data.
		/// </summary>
		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Android.Content.Intent data)
		{
			if(resultCode == Result.Ok)
			{
				switch(requestCode)
				{
					case 0:
						AddAirport(SelectCountryActivity.Airport);
						break;
					case 1:
						AddAirport(SelectAirportByCodeActivity.Airport);
						break;
					// If the info screen closes with Ok while AirportStack still holds airports,
					// the list is reloaded and the info screen is reopened with the same code.
					// This repeats until the stack is empty.
					case ElvevikRequestCodes.AirportInfo:
						if (ElvevikApp.AirportStack.Any())
						{
							ReloadAirportsList();
							var intent = new Android.Content.Intent(this, typeof(AirportInfoActivity));
							StartActivityForResult(intent, ElvevikRequestCodes.AirportInfo);
							OverridePendingTransition(Resource.Animation.fadein, Resource.Animation.fadeout);
						}
						break;
				}
			}
		}


		/// <summary>
		/// Back unwinds one layer per press: delete mode first, then an open fab menu, and only
		/// then the activity.
		/// </summary>
		public override void OnBackPressed()
		{
			if (_deleteMode)
				ToggleDeleteMode();
			else if (_fabMenuManager.IsFabMenuOpen)
				_fabMenuManager.CloseFabMenu();
			else
				Finish();
		}

		public void OnItemClick(AdapterView parent, View view, int position, long id)
		{
			// In delete mode the row's flag is flipped and only that row is redrawn. The
			// select-all box then shows whether every airport is now selected.
			var airport = (Airport)_adapter.GetItemAt(position);
			if (_deleteMode)
			{
				airport.SelectedForDeletion = !airport.SelectedForDeletion;
				((AirportListViewItemControl)view).Update(airport);
				_chkSelectAll.Checked = _adapter.AreAllSelectedForDeletion();
			}
			else if (!_deleteMode)
			{
				// A database setting decides whether a browsed airport is also saved to the user's
				// list. The pushed airport is the one AirportInfoActivity is opened for.
				if (ElvevikApp.Database.AddAirportsIBrowseToMyAirports)
					ElvevikApp.Database.AddAirport(airport);
				ElvevikApp.AirportStack.Push(airport);
				var intent = new Android.Content.Intent(this, typeof(AirportInfoActivity));
				StartActivityForResult(intent, ElvevikRequestCodes.AirportInfo);
				OverridePendingTransition(Resource.Animation.fadein, Resource.Animation.fadeout);
			}
		}

		private void _fabDeleteAirports_Click(object sender, System.EventArgs e)
		{
			DeleteSelectedAirports();
		}

		private void _chkSelectAll_Click(object sender, System.EventArgs e)
		{
			_adapter.SelectAll(_chkSelectAll.Checked);
		}

		/// <summary>
		/// The tapped button is matched by reference against the two menu buttons. Request code 1
		/// means entry by code, and 0 means search by country.
		/// </summary>
		private void _fabMenuManager_OnFabClicked(object sender, FloatingActionButton e)
		{
			if(e == _fabAddAirportEnterCode)
			{
				var intent = new Android.Content.Intent(this, typeof(SelectAirportByCodeActivity));
				StartActivityForResult(intent, 1);
				OverridePendingTransition(Resource.Animation.fadein, Resource.Animation.fadeout);
			}
			else if(e == _fabAddAirportSearchCode)
			{
				var intent = new Android.Content.Intent(this, typeof(SelectCountryActivity));
				StartActivityForResult(intent, 0);
				OverridePendingTransition(Resource.Animation.fadein, Resource.Animation.fadeout);
			}
		}

		private void InitializeView()
		{
			_layoutRoot = FindViewById<RelativeLayout>(Resource.Id.arrivalsRelativeLayoutRoot);
			_chkSelectAll = FindViewById<CheckBox>(Resource.Id.arrivalsCheckBoxAll);

			// The adapter starts empty. ReloadAirportsList at the end of this method fills it from
			// the database.
			_adapter = new AirportsAdapter(this, new List<Airport>());

			_listViewAirports = FindViewById<ListView>(Resource.Id.arrivalsListViewAirport);
			_listViewAirports.Adapter = _adapter;
			_listViewAirports.OnItemClickListener = this;

			_lblNoAirports = FindViewById<TextView>(Resource.Id.arrivalsLabelNoAirports);
			_lblOneAirport = FindViewById<TextView>(Resource.Id.arrivalsLabelOneAirport);

			_frameLayout = FindViewById<FrameLayout>(Resource.Id.arrivalsFrameLayoutFabOverlay);
			_frameLayout = FindViewById<FrameLayout>(Resource.Id.arrivalsFrameLayoutFabOverlay);
			_fabAddAirport = FindViewById<FloatingActionButton>(Resource.Id.arrivalsFabAdd);
			_fabAddAirport.BackgroundTintList = ColorStateList.ValueOf(ElvevikApp.BackgroundColor);

			_fabAddAirportEnterCode = FindViewById<FloatingActionButton>(Resource.Id.arrivalsFabAddEnterCode);
			_fabAddAirportEnterCode.BackgroundTintList = ColorStateList.ValueOf(ElvevikApp.BackgroundColor);
			_lblAddAirportEnterCode = FindViewById<TextView>(Resource.Id.arrivalsLabelAddEnterCode);

			_fabAddAirportSearchCode = FindViewById<FloatingActionButton>(Resource.Id.arrivalsFabAddSearchCode);
			_fabAddAirportSearchCode.BackgroundTintList = ColorStateList.ValueOf(ElvevikApp.BackgroundColor);
			_lblAddAirportSearchCode = FindViewById<TextView>(Resource.Id.arrivalsLabelAddSearchCode);

			_fabDeleteAirports = FindViewById<FloatingActionButton>(Resource.Id.arrivalsFabDeleteAirport);
			_fabDeleteAirports.BackgroundTintList = ColorStateList.ValueOf(ElvevikApp.BackgroundColor);
			_fabDeleteAirports.Click += _fabDeleteAirports_Click;

			ReloadAirportsList();
		}

		/// <summary>
		/// Closes any open fab menu, then flips the mode. In delete mode the up arrow and the add
		/// button are hidden, the delete button is shown, and the delete menu item is hidden.
		/// </summary>
		private void ToggleDeleteMode()
		{
			if (_fabMenuManager.IsFabMenuOpen)
				_fabMenuManager.CloseFabMenu();

			_deleteMode = !_deleteMode;
			SupportActionBar.Title = _deleteMode ? "Delete" : "Arrivals & Departures";

			SupportActionBar.SetDisplayHomeAsUpEnabled(!_deleteMode);
			SupportActionBar.SetDisplayShowHomeEnabled(!_deleteMode);

			_fabAddAirport.Visibility = _deleteMode ? ViewStates.Invisible : ViewStates.Visible;
			_fabDeleteAirports.Visibility = !_deleteMode ? ViewStates.Invisible : ViewStates.Visible;

			_adapter.AllowDeletion(_deleteMode);
			// Setting the adapter again makes the list rebuild its rows, so they pick up the mode
			// passed to AllowDeletion.
			_listViewAirports.Adapter = _adapter;
			_listViewAirports.OnItemClickListener = this;

			// Select-all starts unchecked on each toggle and is shown only in delete mode.
			_chkSelectAll.Checked = false;
			_chkSelectAll.Click += _chkSelectAll_Click;
			_chkSelectAll.Visibility = _deleteMode ? ViewStates.Visible : ViewStates.Gone;

			_menu.FindItem(Resource.Id.menu_delete).SetVisible(!_deleteMode);
			DisplayHelpLegends();
		}

		private void DeleteSelectedAirports()
		{
			// Leaving delete mode before the reload lets the reload's DisplayHelpLegends call see
			// _deleteMode false. The last step hides the delete item again if no airports remain.
			ElvevikApp.Database.DeleteAirports(_adapter.GetSelectedAirportCodes());
			ToggleDeleteMode();
			ReloadAirportsList();
			_menu.FindItem(Resource.Id.menu_delete).SetVisible(!_deleteMode && _adapter.Count > 0);
		}

		private void AddAirport(Airport airport)
		{
			ElvevikApp.Database.AddAirport(airport);
			// After the reload, the delete item is shown only outside delete mode and only when
			// the list has at least one airport.
			ReloadAirportsList();
			_menu.FindItem(Resource.Id.menu_delete).SetVisible(!_deleteMode && _adapter.Count > 0);
		}

		private void ReloadAirportsList()
		{
			// The adapter's contents are replaced with the stored airports, and the list is then
			// told to redraw.
			_adapter.ReplaceContents(ElvevikApp.Database.GetAirports());
			_adapter.NotifyDataSetChanged();
			DisplayHelpLegends();
		}

		private void DisplayHelpLegends()
		{
			// Example: with 0 airports outside delete mode, only the no-airports label shows. With
			// 3 airports, the one-airport label and the list show. With 5 or more, only the list
			// shows. In delete mode both labels stay hidden.
			var count = _adapter.Count;
			_lblNoAirports.Visibility = !_deleteMode && count == 0 ? ViewStates.Visible : ViewStates.Invisible;
			_lblOneAirport.Visibility = !_deleteMode && count > 0 && count < 5 ? ViewStates.Visible : ViewStates.Invisible;
			_listViewAirports.Visibility = count > 0 ? ViewStates.Visible : ViewStates.Invisible;
		}
	}
}
