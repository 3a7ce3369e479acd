/*
 * Backs a list view with a list of airlines. GetView reuses a recycled row control when one is
 * passed in, otherwise creates one, and fills it from the airline at that position. The indexer
 * and GetItemAt read the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Views;
using Android.Widget;

namespace Elvevik
{
	internal class AirlinesAdapter : BaseAdapter<object>
	{
		List<Airline> _airlines = new List<Airline>();
		Activity _activity;

		public AirlinesAdapter(Activity context, IEnumerable<Airline> airlines) :
		base()
		{
			_activity = context;
			_airlines = new List<Airline>(airlines);
		}

		public override Java.Lang.Object GetItem(int position)
		{
			// Items are read through the indexer or GetItemAt, not through this Java-object
			// accessor.
			return null;
		}
		public override object this[int position]
		{
			get { return _airlines.ElementAt(position); }
		}

		public override int Count
		{
			get { return _airlines.Count; }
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
				item = new AirlineListViewItemControl(_activity);
			}

			Airline airline = _airlines.ElementAt(position);
			((AirlineListViewItemControl)item).Update(airline);

			return item;
		}

		public object GetItemAt(int position)
		{
			object item = null;

			// A position at or past Count gives null instead of an exception; with 5 airlines,
			// position 5 returns null.
			if (position < _airlines.Count)
			{
				item = _airlines.ElementAt(position);
			}

			return item;
		}

		public void ReplaceContents(IEnumerable<Airline> airlines)
		{
			_airlines.Clear();
			// The list is changed in place, but the view is not notified, so callers must call
			// NotifyDataSetChanged themselves.
			_airlines.AddRange(airlines);
		}
	}
}
