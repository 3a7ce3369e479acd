/*
 * Displays an airport's name, city and country, and its local time, in a layout inflated at
 * construction. The Airport overload shows a placeholder while flights load. The AirportDetails
 * overload then writes a formatted local time or a fallback message. After either call, the city
 * label is narrowed so it does not run under the local-time text.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Elvevik
{
	class AirportDetailsControl : RelativeLayout
	{
		private TextView _lblName;
		private TextView _lblCity;
		private TextView _lblLocalTime;

		public AirportDetailsControl(Context context) : 
			this (context, null)
		{
		}

		public AirportDetailsControl (Context context, IAttributeSet attrs) :
			base (context, attrs)
		{
			Initialize ();
		}

		public AirportDetailsControl (Context context, IAttributeSet attrs, int defStyleAttr) :
			base (context, attrs, defStyleAttr)
		{
			Initialize ();
		}

		public void Update(Airport airport)
		{
			_lblName.Text = airport.Name;
			_lblCity.Text = string.Format("{0}, {1}", airport.City, airport.Country);

			_lblLocalTime.Text = "Getting flights...";
			EnsureCityDoesntObscureLocalTime();
		}

		public void Update(AirportDetails details)
		{
			// A null details object keeps the name and city written earlier and replaces only the
			// time text.
			if (details == null)
			{
				_lblLocalTime.Text = "Local time not available";
			}
			else
			{
				_lblName.Text = details.Name;
				_lblCity.Text = string.Format("{0}, {1}", details.City, details.Country);
				// The time part follows the stored 24-hour setting, "HH:mm" or "h:mm tt", after
				// weekday, day, month and year.
				string fmt = "ddd d MMM yyyy " + 
					(ElvevikApp.Database.Use24HourClock ? "HH:mm" : "h:mm tt");
				_lblLocalTime.Text = string.Format("{0} {1}", 
					details.GetLocalTime().ToString(fmt), details.TimezoneName);
			}

			EnsureCityDoesntObscureLocalTime();
		}

		private void Initialize()
		{
			View.Inflate(Context, Resource.Layout.AirportDetails, this);

			_lblName = FindViewById<TextView>(Resource.Id.aptName);
			_lblCity = FindViewById<TextView>(Resource.Id.aptCity);
			_lblLocalTime = FindViewById<TextView>(Resource.Id.aptLocalTime);
		}

		private void EnsureCityDoesntObscureLocalTime()
		{
			// City width is the control width minus the measured pixel width of the time text
			// minus a 20-pixel gap; a 600-wide control with 200 of text leaves 380.
			int widthLocalTime = (int)_lblLocalTime.Paint.MeasureText(_lblLocalTime.Text);
			_lblCity.SetWidth(Width - widthLocalTime - 20);
		}
	}
}
