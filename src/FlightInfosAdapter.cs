/*
 * Backs a list of tracked flights by wrapping each FlightInfo in a view model and placing date
 * separator models between them. Adding, replacing, updating and removing all run Sort. Sort
 * strips the separators, orders flights by effective departure or arrival time, then inserts
 * separators where the date changes. Deletion state lives on the flights themselves: the adapter
 * can enable deletion, select all or only arrived flights, and check whether a group is fully
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;

namespace Elvevik
{
	class FlightInfosAdapter: BaseAdapter<object> 
	{
		private Activity _activity;
		private List<FlightInfoViewModel> _items = new List<FlightInfoViewModel>();
		/// <summary>
		/// Starts at the enum's zero value; only DepartureTime and ArrivalTime reorder the items,
		/// and any other value keeps the current order.
		/// </summary>
		private FlightSortBy _sortBy;
		private bool _sortAscending = true;

		public FlightInfosAdapter(Activity context, IEnumerable<FlightInfo> flights)
		{
			_activity = context;
			_items = new List<FlightInfoViewModel>();

			foreach (var f in flights)
			{
				_items.Add(new FlightInfoViewModel(f));
			}

			Sort();
		}
		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}
		public override object this[int position]
		{
			get { return _items.ElementAt(position); }
		}
		public override int Count
		{
			get
			{
				return _items.Count;
			}
		}
		/// <summary>
		/// Counts only flight rows, leaving out the separator rows that Count includes.
		/// </summary>
		public int FlightCount
		{
			get
			{
				return _items.Where(p => p.BehavesAs == 
					FlightInfoViewModel.Behavior.FlightInfo).Count();
			}
		}
		public override long GetItemId(int position)
		{
			return position;
		}
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view = convertView;

			if (view == null)
			{
				view = new MyFlightListViewItemControl (_activity);
			} 

			FlightInfoViewModel flight = _items.ElementAt (position);
			((MyFlightListViewItemControl)view).Update (flight, _activity.FilesDir.Path);

			return view;
		}
		public object GetItemAt(int position)
		{
			if (position < _items.Count)
			{
				return _items.ElementAt(position);
			}
			return null;
		}
		public void ReplaceContents(IEnumerable<FlightInfo> flights)
		{
			_items.Clear();
			foreach (var f in flights)
			{
				_items.Add(new FlightInfoViewModel(f));
			}

			Sort();

			NotifyDataSetChanged();
		}
		public void ClearContents()
		{
			_items.Clear();
			_items.Clear();

			NotifyDataSetChanged();
		}
		public void AddFlight(FlightInfo flight)
		{
			_items.Add(new FlightInfoViewModel(flight));

			Sort();

			NotifyDataSetChanged();
		}
		public void UpdateFlight(FlightInfo flight)
		{
			// A flight with no match is ignored rather than added.
			var curr = _items.FirstOrDefault(p => IsSameFlight(p, flight));
			if (curr != null)
			{
				//Replacing existing record
				_items.Remove(curr);
				_items.Add(new FlightInfoViewModel(flight));

				Sort();

				NotifyDataSetChanged();
			}
		}
		public void RemoveFlight(FlightInfo flight)
		{
			// Single throws when no item matches or when more than one matches, unlike
			// UpdateFlight, which skips a missing flight.
			var curr = _items.Single(p => IsSameFlight(p, flight));
			_items.Remove(curr);

			// Sorting again puts the date separators back where flights remain.
			Sort();

			NotifyDataSetChanged();
		}
		private static bool IsSameFlight(FlightInfoViewModel item, FlightInfo flight)
		{
			// An existing flight is identified by departure airport, arrival airport and scheduled
			// departure, not by reference, since the caller's copy is another object.
			return item.BehavesAs == FlightInfoViewModel.Behavior.FlightInfo &&
				item.FlightInfo.DepartureAirport.Code == flight.DepartureAirport.Code &&
				item.FlightInfo.ArrivalAirport.Code == flight.ArrivalAirport.Code &&
				item.FlightInfo.DepartureTime.Scheduled.GetValueOrDefault() == flight.DepartureTime.Scheduled.GetValueOrDefault();
		}
		/// <summary>
		/// Switching deletion on or off also clears every selection.
		/// </summary>
		public void AllowDeletion(bool allow)
		{
			foreach (var f in _items)
			{
				if (f.BehavesAs == FlightInfoViewModel.Behavior.FlightInfo)
				{
					f.FlightInfo.AllowDeletion = allow;
					f.FlightInfo.SelectedForDeletion = false;
				}
			}

			NotifyDataSetChanged();
		}
		public void SelectAll(bool select)
		{
			foreach (var f in _items)
			{
				if (f.BehavesAs == FlightInfoViewModel.Behavior.FlightInfo)
				{
					f.FlightInfo.SelectedForDeletion = select;
				}
			}

			NotifyDataSetChanged();
		}
		public void SelectArrived(bool select)
		{
			foreach (var f in _items)
			{
				if (f.BehavesAs == FlightInfoViewModel.Behavior.FlightInfo)
				{
					// A flight counts as arrived once it has an actual arrival time; other flights
					// keep their current selection.
					if (f.FlightInfo.ArrivalTime.Actual != null)
					{
						f.FlightInfo.SelectedForDeletion = select;
					}
				}
			}

			NotifyDataSetChanged();
		}
		public IEnumerable<FlightInfo> GetSelectedFlights()
		{
			return _items.Where(p => p.BehavesAs == 
				FlightInfoViewModel.Behavior.FlightInfo && p.FlightInfo.SelectedForDeletion).
				Select(p => p.FlightInfo);
		}
		/// <summary>
		/// An empty list returns false instead of reporting as fully selected, and a flight that
		/// disallows deletion counts as unselected.
		/// </summary>
		public bool AreAllSelectedForDeletion()
		{
			if (!_items.Any(p => p.BehavesAs == 
				FlightInfoViewModel.Behavior.FlightInfo))
			{
				return false;
			}

			foreach (var f in _items)
			{
				if (f.BehavesAs == FlightInfoViewModel.Behavior.FlightInfo)
				{
					if ((!f.FlightInfo.AllowDeletion)||(!f.FlightInfo.SelectedForDeletion))
					{
						return false;
					}
				}
			}

			return true;
		}
		public bool AreAllArrivedSelectedForDeletion()
		{
			// Applies the same rule only to arrived flights and returns false when none have
			// arrived.
			if (!_items.Any(p => p.BehavesAs == 
				FlightInfoViewModel.Behavior.FlightInfo &&
				p.FlightInfo.ArrivalTime.Actual != null))
			{
				return false;
			}

			foreach (var f in _items)
			{
				if (f.BehavesAs == FlightInfoViewModel.Behavior.FlightInfo)
				{
					if (f.FlightInfo.ArrivalTime.Actual != null)
					{
						if ((!f.FlightInfo.AllowDeletion)||(!f.FlightInfo.SelectedForDeletion))
						{
							return false;
						}
					}
				}
			}

			return true;
		}
		public void GetSortMode(out FlightSortBy sortBy, out bool sortAscending)
		{
			sortBy = _sortBy;
			sortAscending = _sortAscending;
		}
		/// <summary>
		/// Sort does not call NotifyDataSetChanged here, so the list redraws only when something
		/// else notifies it.
		/// </summary>
		public void SetSortMode(FlightSortBy sortBy, bool sortAscending)
		{
			_sortBy = sortBy;
			_sortAscending = sortAscending;

			Sort();
		}
		public IEnumerable<FlightInfo> GetArrivedFlights()
		{
			List<FlightInfo> flights = new List<FlightInfo>();
			foreach (var f in _items.Where(p => 
				p.BehavesAs == FlightInfoViewModel.Behavior.FlightInfo &&
				p.FlightInfo.ArrivalTime.Actual != null))
			{
				// Results are collected from Clone() into a new list, so later sorting or
				// replacement here does not change what the caller holds.
				flights.Add(f.FlightInfo.Clone());
			}
			return flights;
		}
		public IEnumerable<FlightInfo> GetNonArrivedFlights()
		{
			List<FlightInfo> flights = new List<FlightInfo>();
			foreach (var f in _items.Where(p => 
				p.BehavesAs == FlightInfoViewModel.Behavior.FlightInfo &&
				p.FlightInfo.ArrivalTime.Actual == null))
			{
				flights.Add(f.FlightInfo.Clone());
			}
			return flights;
		}
		private void Sort()
		{
			// Separators are removed first so that only flights are ordered, and fresh separators
			// are then built to match the new order.
			RemoveAdornments();

			switch (_sortBy)
			{
			case FlightSortBy.DepartureTime:
				// Ties on time sort by airline code, then by flight number parsed as an integer,
				// so "9" precedes "10". Descending order reverses only the time and not the
				// tie-breakers. A flight number that is not an integer makes int.Parse throw.
				_items = (_sortAscending ? _items.OrderBy(
					p => p.FlightInfo.DepartureTime.Effective.GetValueOrDefault()).ThenBy(
						p => p.FlightInfo.Code).ThenBy(
							p => int.Parse(p.FlightInfo.FlightNumber)).ToList() 
					: _items.OrderByDescending(p => p.FlightInfo.DepartureTime.Effective.GetValueOrDefault()).
							ThenBy(
							p => p.FlightInfo.Code).ThenBy(
								p => int.Parse(p.FlightInfo.FlightNumber)).ToList());
				break;

			case FlightSortBy.ArrivalTime:
				_items = (_sortAscending ? _items.OrderBy(
					p => p.FlightInfo.ArrivalTime.Effective.GetValueOrDefault()).ThenBy(
						p => p.FlightInfo.Code).ThenBy(
							p => int.Parse(p.FlightInfo.FlightNumber)).ToList() 
					: _items.OrderByDescending(p => p.FlightInfo.ArrivalTime.Effective.GetValueOrDefault()).
							ThenBy(
							p => p.FlightInfo.Code).ThenBy(
								p => int.Parse(p.FlightInfo.FlightNumber)).ToList());
				break;

			// Any other sort value leaves the order as it stands, and separators are still
			// rebuilt.
			default:
				break;
			}

			InsertAdornments();
		}
		private void RemoveAdornments()
		{
			foreach (var separator in _items.Where(
				p => p.BehavesAs == FlightInfoViewModel.Behavior.DateSeparator).ToList())
			{
				_items.Remove(separator);
			}
		}
		private void InsertAdornments()
		{
			if (!_items.Any())
			{
				return;
			}

			// The first date group gets no separator because of first; later date changes each add
			// one, so dates 1, 1, 2 give flight, flight, separator, flight.
			DateTime separatorDate = DateTime.MinValue.Date;
			bool first = true;
			List<FlightInfoViewModel> newItems = new List<FlightInfoViewModel>();
			foreach (var f in _items)
			{
				// The date key follows the sort field, so the separators match the times the list
				// is ordered by.
				var effTime = (_sortBy == FlightSortBy.DepartureTime ? 
					f.FlightInfo.DepartureTime.Effective.GetValueOrDefault() : f.FlightInfo.ArrivalTime.Effective.GetValueOrDefault());

				if (effTime.Date != separatorDate)
				{
					separatorDate = effTime.Date;
					FlightInfoViewModel model = new FlightInfoViewModel(effTime.Date);
					if (!first)
					{
						newItems.Add(model);
					}
				}
				newItems.Add(f);
				first = false;
			}

			_items = newItems;
		}
	}
}
