/*
 * A list row view that shows a country's name and its airport count. The first Update call
 * inflates the layout, and later calls rebind the existing labels to another country.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Elvevik
{
    class CountryListViewItemControl : LinearLayout
    {
        Country _country;
        
        TextView _lblCountry;
        TextView _lblAirportCount;

        public CountryListViewItemControl(Context ctx) : base(ctx)
        {
        }

        public CountryListViewItemControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CountryListViewItemControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public void Update(Country country)
        {
            // The null check on the label makes inflation happen only once per view instance.
            if (_lblCountry == null)
            {
                Inflate(Context, Resource.Layout.CountryListViewItemControl, this);
                _lblCountry = FindViewById<TextView>(Resource.Id.lblCountry);
                _lblAirportCount = FindViewById<TextView>(Resource.Id.lblAirportCount);
            }

            _country = country;

            // Names longer than 30 characters keep their first 26 characters plus " ...", so the
            // label is at most 30 characters. A 35-character name becomes 26 characters plus the
            // suffix.
            if (country.Name.Length > 30)
            {
                _lblCountry.Text = country.Name.Substring(0, 26) + " ...";
            }
            else
            {
                _lblCountry.Text = country.Name;
            }

            _lblAirportCount.Text = string.Format("{0}", country.AirportCount);
        }
    }
}
