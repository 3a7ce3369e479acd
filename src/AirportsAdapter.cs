/*
 * Keeps a full airport list and a filtered list, and the list view shows the filtered one: Count,
 * the indexer, GetItemAt and GetView all read _filteredAirports. Replacing or adding airports
 * reruns the stored filter, and ApplyFilter ends by notifying the view, so the screen stays in
 * step with the data. Deletion state lives on the airport objects themselves. AllowDeletion clears
 * every selection, SelectAll marks them all, and the two query methods read those flags across the
 * full list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Views;
using Android.Widget;

namespace Elvevik
{
	class AirportsAdapter : BaseAdapter<object>
	{
		List<Airport> _airports = new List<Airport>();
		List<Airport> _filteredAirports = new List<Airport>();
		Activity _activity;
		/// <summary>
		/// Stored upper-cased so that ReplaceContents and AddContents can reapply the user's
		/// current filter to new data.
		/// </summary>
		string _filterText;

		public AirportsAdapter(Activity context, IEnumerable<Airport> airports) :
		base()
		{
			_activity = context;
			_airports = new List<Airport>(airports);
			// A null filter keeps every airport, so the filtered list starts out as a copy of the
			// full list.
			ApplyFilter(null);
		}

		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}
		public override object this[int position]
		{
			get { return _filteredAirports.ElementAt(position); }
		}

		public override int Count
		{
			get { return _filteredAirports.Count; }
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var item = convertView;
			if (item == null)
			{
				item = new AirportListViewItemControl(_activity);
			}

			Airport airport = _filteredAirports.ElementAt(position);
			((AirportListViewItemControl)item).Update(airport);

			return item;
		}

		public object GetItemAt(int position)
		{
			object item = null;

			if (position < _filteredAirports.Count)
			{
				item = _filteredAirports.ElementAt(position);
			}

			return item;
		}

		public void ReplaceContents(IEnumerable<Airport> airports)
		{
			_airports.Clear();
			_airports.AddRange(airports);
			ApplyFilter(_filterText);
		}

		public void AddContents(IEnumerable<Airport> airports)
		{
			// Only the incoming batch is sorted by code, and it is appended after the existing
			// airports, so the full list is ordered only within each batch.
			_airports.AddRange(airports.OrderBy(p => p.Code));
			ApplyFilter(_filterText);
		}

		public void ApplyFilter(string filterText)
		{
			_filterText = filterText == null ? null : filterText.ToUpper();
			_filteredAirports.Clear();
			foreach (var a in _airports)
			{
				// The emptiness test looks at the raw argument, but matching uses the upper-cased
				// _filterText as a substring of name, city or code; for example, "ber" keeps code
				// "BER" and any name or city containing "BER".
				if (string.IsNullOrWhiteSpace(filterText) ||
				    a.Name.ToUpper().Contains(_filterText) ||
				    a.City.ToUpper().Contains(_filterText) ||
				    a.Code.ToUpper().Contains(_filterText))
				{
					_filteredAirports.Add(a);
				}
			}
			this.NotifyDataSetChanged();
		}

		public void AllowDeletion(bool allow)
		{
			// Acts on the full list rather than the filtered one, so airports hidden by the filter
			// are also reset.
			foreach (var a in _airports)
			{
				a.AllowDeletion = allow;
				a.SelectedForDeletion = false;
			}

			this.NotifyDataSetChanged();
		}

		public void SelectAll(bool select)
		{
			foreach (var a in _airports)
			{
				a.SelectedForDeletion = select;
			}

			this.NotifyDataSetChanged();
		}

		public IEnumerable<string> GetSelectedAirportCodes()
		{
			// The query is lazy, so it reports the selection flags as they are when the result is
			// enumerated, not when this method is called.
			return _airports.Where(p => p.SelectedForDeletion).Select(p => p.Code);
		}

		public bool AreAllSelectedForDeletion()
		{
			// Any airport that disallows deletion or is unselected gives false; an empty list
			// gives true.
			if (_airports.Any(p => !p.AllowDeletion) || _airports.Any(p => !p.SelectedForDeletion))
			{
				return false;
			}
			return true;
		}
	}
}
