/*
 * Shows an airport's ratings in ten text labels inflated from one layout. Each constructor ends up
 * calling Initialize once, which inflates the layout into the control and caches each label, so
 * Update relies on construction having finished. Update either fills every label with "N/A" for a
 * null rating or formats each rating field through GetDisplayRating.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Elvevik
{
    internal class AirportRatingControl: RelativeLayout
    {
        /// <summary>
        /// Cached once by Initialize; each label maps to one rating field and only Update writes to
        /// it.
        /// </summary>
        TextView _lblOverall, _lblGettingTo, _lblCheckIn, _lblSecurityCheck, _lblTerminalFacilities, _lblWiFi, _lblFoodRetailServices, _lblImmigrationCustoms, _lblLounge, _lblBaggageClaim;

        /// <summary>
        /// Chains to the two-argument constructor with null attributes, so the layout is inflated
        /// exactly once.
        /// </summary>
        public AirportRatingControl(Context context) : this(context, null)
        {
        }

        public AirportRatingControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public AirportRatingControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        public void Update(AirportRating rating)
        {
            string notAvailable = "N/A";

            // A missing rating object blanks every label, so a reused control shows no stale
            // values.
            if (rating == null)
            {
                _lblOverall.Text = notAvailable;
                _lblGettingTo.Text = notAvailable;
                _lblCheckIn.Text = notAvailable;
                _lblSecurityCheck.Text = notAvailable;
                _lblTerminalFacilities.Text = notAvailable;
                _lblWiFi.Text = notAvailable;
                _lblFoodRetailServices.Text = notAvailable;
                _lblImmigrationCustoms.Text = notAvailable;
                _lblLounge.Text = notAvailable;
                _lblBaggageClaim.Text = notAvailable;
            }
            else
            {
                _lblOverall.Text = GetDisplayRating(rating.OverallRating);
                _lblGettingTo.Text = GetDisplayRating(rating.GettingTo);
                _lblCheckIn.Text = GetDisplayRating(rating.CheckIn);
                _lblSecurityCheck.Text = GetDisplayRating(rating.SecurityCheck);
                _lblTerminalFacilities.Text = GetDisplayRating(rating.TerminalFacilities);
                _lblWiFi.Text = GetDisplayRating(rating.WiFi);
                _lblFoodRetailServices.Text = GetDisplayRating(rating.FoodRetailServices);
                _lblImmigrationCustoms.Text = GetDisplayRating(rating.ImmigrationCustoms);
                _lblLounge.Text = GetDisplayRating(rating.Lounge);
                _lblBaggageClaim.Text = GetDisplayRating(rating.BaggageClaim);
            }
        }

        private void Initialize()
        {
            // Attaching the inflated views to this control is what lets the FindViewById calls
            // below find them by id.
            Inflate(Context, Resource.Layout.CtrlRatings, this);
            _lblOverall = FindViewById<TextView>(Resource.Id.lblOverall);
            _lblGettingTo = FindViewById<TextView>(Resource.Id.lblGettingTo);
            _lblCheckIn = FindViewById<TextView>(Resource.Id.lblCheckIn);
            _lblSecurityCheck = FindViewById<TextView>(Resource.Id.lblSecurityCheck);
            _lblTerminalFacilities = FindViewById<TextView>(Resource.Id.lblTerminalFacilities);
            _lblWiFi = FindViewById<TextView>(Resource.Id.lblWiFi);
            _lblFoodRetailServices = FindViewById<TextView>(Resource.Id.lblFoodRetailServices);
            _lblImmigrationCustoms = FindViewById<TextView>(Resource.Id.lblImmigrationCustoms);
            _lblLounge = FindViewById<TextView>(Resource.Id.lblLounge);
            _lblBaggageClaim = FindViewById<TextView>(Resource.Id.lblBaggageClaim);
        }

        /// <summary>
        /// Zero counts as no data, so a real 0 rating also shows "N/A". Any other value gets a
        /// percent sign: 85 gives "85%" and -5 gives "-5%".
        /// </summary>
        private string GetDisplayRating(int rating)
        {
            if (rating == 0) return "N/A";
            else return string.Format("{0}%", rating);
        }
    }
}
