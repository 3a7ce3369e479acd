/*
 * A list row view that shows one airport's name, city with country, and code, along with a
 * deletion checkbox. Update binds a row to an airport and can be called again to rebind it to
 * another airport. Ticking the checkbox flips the bound airport's SelectedForDeletion flag.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Elvevik
{
    class AirportListViewItemControl : RelativeLayout
    {
        Airport _airport;
      
        CheckBox _chkDelete;
        TextView _lblName;
        TextView _lblCity;
        TextView _lblCode;

        public AirportListViewItemControl(Context ctx) : base(ctx)
        {
        }

        public AirportListViewItemControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AirportListViewItemControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public void Update(Airport airport)
        {
            // The layout is inflated and the click handler attached only on the first Update. A
            // rebound row reuses its views, so the handler is never added twice.
            if (_lblName == null)
            {
                Inflate(Context, Resource.Layout.AirportListViewItemControl, this);
                _chkDelete = FindViewById<CheckBox>(Resource.Id.chkDelete);
                _chkDelete.Click += _chkDelete_Click;
                _lblName = FindViewById<TextView>(Resource.Id.lblName);
                _lblCity = FindViewById<TextView>(Resource.Id.lblCity);
                _lblCode = FindViewById<TextView>(Resource.Id.lblCode);
            }
			
            _airport = airport;
            // Gone also removes the checkbox from the layout, so rows for airports that cannot be
            // deleted take up no space for it.
            _chkDelete.Visibility = airport.AllowDeletion ? ViewStates.Visible : ViewStates.Gone;
            _chkDelete.Checked = airport.SelectedForDeletion;
            _lblName.Text = airport.Name;
            var city = airport.City;

            if (airport.Country != null)
            {
                // With a country the label reads "City, Country". Without one it shows the city
                // alone.
                city = string.Format("{0}, {1}", airport.City, airport.Country);
            }
            
            _lblCity.Text = city;
            _lblCode.Text = airport.Code;
        }

        void _chkDelete_Click(object sender, EventArgs e)
        {
            // This toggles the model rather than reading the checkbox state. It affects whichever
            // airport was bound last.
            _airport.SelectedForDeletion = !_airport.SelectedForDeletion;
        }
    }
}
