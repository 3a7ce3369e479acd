/*
 * Shows one airline as a list row: Update inflates the row layout on first use, keeps the given
 * airline and writes its name and code into two labels.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Elvevik
{
	class AirlineListViewItemControl : LinearLayout
	{
		private TextView _lblAirline;
		private TextView _lblCode;
		private Airline _airline;

		public AirlineListViewItemControl(Context ctx): base(ctx) { }

		public AirlineListViewItemControl (Context context, IAttributeSet attrs) :
			base (context, attrs)
		{
		}

		public AirlineListViewItemControl (Context context, IAttributeSet attrs, int defStyleAttr) :
			base (context, attrs, defStyleAttr)
		{
		}

		public void Update(Airline airline)
		{
			// The layout is inflated only once, so a recycled row reuses the labels it already
			// found.
			if (_lblAirline == null)
			{
				View.Inflate(Context, Resource.Layout.AirlineListViewItem, this);
				_lblAirline = FindViewById<TextView>(Resource.Id.airlineName);
				_lblCode = FindViewById<TextView>(Resource.Id.airlineCode);
			}
			_airline = airline;
			// Names over 30 characters become the first 26 plus " ...", so a 35-character name
			// shows as 30 characters.
			if (airline.Name.Length > 30)
			{
				_lblAirline.Text = airline.Name.Substring(0, 26) + " ...";
			}
			else
			{
				_lblAirline.Text = airline.Name;
			}
			_lblCode.Text = airline.Code;
		}
	}
}
