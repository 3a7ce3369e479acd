/*
 * Backs the country list view with a full list and a filtered list, and the view reads only the
 * filtered one. Filtering trims and upper-cases the text, then keeps countries whose upper-cased
 * name begins with it. Replacing or appending countries reruns the stored filter, and ApplyFilter
 * notifies the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Views;
using Android.Widget;

namespace Elvevik
{
	class CountriesAdapter : BaseAdapter<object>
	{
		List<Country> _countries = new List<Country>();
		List<Country> _filteredCountries = new List<Country>();
		Activity _activity;
		string _filterText;

		public CountriesAdapter(Activity context, IEnumerable<Country> countries) :
		base()
		{
			_activity = context;
			_countries = new List<Country>(countries);
			// A null filter keeps all countries, so the filtered list starts as a full copy.
			ApplyFilter(null);
		}

		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}
		public override object this[int position]
		{
			get { return _filteredCountries.ElementAt(position); }
		}

		public override int Count
		{
			get { return _filteredCountries.Count; }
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
				item = new CountryListViewItemControl(_activity);
			}

			Country country = _filteredCountries.ElementAt(position);
			((CountryListViewItemControl)item).Update(country);

			return item;
		}

		public object GetItemAt(int position)
		{
			object item = null;

			if (position < _filteredCountries.Count)
			{
				item = _filteredCountries.ElementAt(position);
			}

			return item;
		}

		public void ReplaceContents(IEnumerable<Country> countries)
		{
			_countries.Clear();
			_countries.AddRange(countries);
			ApplyFilter(_filterText);
		}

		public void AddContents(IEnumerable<Country> countries)
		{
			// Appended in the order given, without sorting.
			_countries.AddRange(countries);
			ApplyFilter(_filterText);
		}
			
		public void ApplyFilter(string filterText)
		{
			_filterText = filterText == null ? null : filterText.Trim().ToUpper();
			_filteredCountries.Clear();
			foreach (var c in _countries)
			{
				// Because the test uses the trimmed text, whitespace-only input shows every
				// country; " nor" becomes "NOR" and keeps names beginning with "Nor".
				if (string.IsNullOrEmpty(_filterText) ||
					c.Name.ToUpper().StartsWith(_filterText))
				{
					_filteredCountries.Add(c);
				}
			}
			this.NotifyDataSetChanged();
		}
	}
}
