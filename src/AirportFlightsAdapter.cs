/*
 * Feeds a ListView with airport flights, keeping a full list and a filtered copy. Each list is
 * wrapped with adornment rows: a leading and a trailing marker built from the bool constructor,
 * plus date separators. Every content change except ClearContents runs through ApplyFilter.
 * ApplyFilter strips the adornments from the full list, refilters by text, re-adorns both lists
 * and notifies the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;

namespace Elvevik
{
	class AirportFlightsAdapter: BaseAdapter<object> 
	{
		private Activity _activity;
		private string _filterText;
		private List<AirportFlight> _flights =  new List<AirportFlight>();
		private List<AirportFlight> _filteredFlights = new List<AirportFlight>();

		public AirportFlightsAdapter(Activity context, IEnumerable<AirportFlight> flights)
		{
			_activity = context;
			_flights =  new List<AirportFlight>(flights);
			ApplyFilter(null);
		}
		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}
		public override object this[int position]
		{
			get { return _filteredFlights.ElementAt(position); }
		}
		public override int Count
		{
			get
			{
				return _filteredFlights.Count;
			}
		}
		/// <summary>
		/// Counts only real flight rows, leaving out the marker and separator rows that Count
		/// includes.
		/// </summary>
		public int FlightCount
		{
			get
			{
				return _filteredFlights.Where(p => p.BehavesAs == 
					AirportFlight.Behavior.FlightInfo).Count();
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
				view = new FlightListViewItemControl (_activity);
			} 

			AirportFlight flight = _filteredFlights.ElementAt (position);
			((FlightListViewItemControl)view).Update (flight);

			return view;
		}
		/// <summary>
		/// Returns null instead of throwing when the position is at or past the end.
		/// </summary>
		public object GetItemAt(int position)
		{
			if (position < _filteredFlights.Count)
			{
				return _filteredFlights.ElementAt(position);
			}
			return null;
		}
		public void ClearContents()
		{
			_flights.Clear();
			_filteredFlights.Clear();

			NotifyDataSetChanged();
		}
		public void AppendContents(IEnumerable<AirportFlight> flights)
		{
			_flights.AddRange(flights);
			ApplyFilter(_filterText);
		}
		public void PrependContents(IEnumerable<AirportFlight> flights)
		{
			List<AirportFlight> newFlights = new List<AirportFlight>(flights);
			newFlights.AddRange(_flights);
			_flights = newFlights;
			ApplyFilter(_filterText);
		}
		public void ApplyFilter(string filterText)
		{
			// The filter is stored upper-cased so Append and Prepend can reapply it. Airline,
			// number, city and airport code are upper-cased before matching, while the combined
			// code is matched as it stands and also against the filter without spaces, so "AB 123"
			// matches "AB123".
			_filterText = (filterText == null ? null : filterText.ToUpper());
			_filteredFlights.Clear();

			// The full list still holds the adornments from the previous call, so they are removed
			// before filtering.
			RemoveAdornments(_flights);

			foreach (var f in _flights)
			{
				// Arrivals are matched on their origin; departures are matched on their
				// destination.
				var city = (f.IsArrival ? f.OriginCity : f.DestinationCity);
				var airportCode = (f.IsArrival ? f.OriginAirportCode : f.DestinationAirportCode);
				var flightCode = f.Code + f.FlightNumber;

				if ((string.IsNullOrWhiteSpace(filterText)) ||
				    (f.Airline.ToUpper().Contains(_filterText)) ||
				    (f.FlightNumber.ToUpper().Contains(_filterText)) ||
				    (city.ToUpper().Contains(_filterText)) ||
				    (airportCode.ToUpper().Contains(_filterText)) ||
				    (flightCode.Contains(_filterText)) ||
				    (flightCode.Contains(_filterText.Replace(" ", string.Empty))))
				{
					_filteredFlights.Add(f);
				}
			}

			InsertAdornments(_flights);
			InsertAdornments(_filteredFlights);

			NotifyDataSetChanged();
		}
		public void SelectFlight(AirportFlight selectedFlight)
		{
			foreach (var f in _flights)
			{
				f.Selected = (f == selectedFlight);
			}

			NotifyDataSetChanged();
		}
		private void RemoveAdornments(List<AirportFlight> flights)
		{
			foreach (var flight in flights.Where(p => p.BehavesAs != AirportFlight.Behavior.FlightInfo).ToList())
			{
				flights.Remove(flight);
			}
		}
		private void InsertAdornments(List<AirportFlight> flights)
		{
			if (!flights.Any())
			{
				return;
			}

			List<AirportFlight> newFlights = new List<AirportFlight>();
			newFlights.Add(new AirportFlight(false));

			// The first separator takes the earliest scheduled date but is never added itself. The
			// loop adds a separator each time a row's date differs from the last separator's date,
			// so flights on days 1, 1, 2 give flight, flight, separator, flight.
			AirportFlight dateSepFlight = new AirportFlight(flights.OrderBy(p => p.GetScheduledTime()).First().GetScheduledTime().Date);

			for (int i = 0; i < flights.Count;i++)
			{
				var scheduledTime = flights[i].GetScheduledTime();
				if (scheduledTime.Date != dateSepFlight.SeparatorDate.Value.Date)
				{
					dateSepFlight = new AirportFlight(scheduledTime.Date);
					newFlights.Add(dateSepFlight);
				}
				newFlights.Add(flights[i]);
			}

			newFlights.Add(new AirportFlight(true));

			flights.Clear();
			flights.AddRange(newFlights);
		}
	}
}
