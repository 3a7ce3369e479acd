/*
 * Shows elapsed and remaining flight time as text, plus a progress bar animated to the new share
 * of elapsed time on each Update.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

using Elvevik.Utility;

namespace Elvevik
{
     internal class FlightTimeControl : RelativeLayout
    {
        TextView _lblElapsed, _lblRemaining;
        ProgressBar _progBar;

        public FlightTimeControl(Context context) : this(context, null)
        {
        }

        public FlightTimeControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public FlightTimeControl(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        public void Update(int totalTimeMins, int elapsedTimeMins, int remainingTimeMins)
        {
            _lblElapsed.Text = string.Format("Elapsed: {0}", DateTimeHelper.MinutesToHoursAndMins(elapsedTimeMins));
            _lblRemaining.Text = string.Format("Remaining: {0}", DateTimeHelper.MinutesToHoursAndMins(remainingTimeMins));

            int oldPerc = _progBar.Progress;
            // The whole percent times 100 fits the bar's Max of 10000. For example, 30 elapsed and
            // 90 remaining gives 3000/120 = 25, so 2500. The percent is truncated before scaling,
            // so the bar moves in steps of 100.
            int newPerc = (elapsedTimeMins * 100 / (elapsedTimeMins + remainingTimeMins)) * 100;

            // The animation is given the bar's current progress as its start and runs for one
            // second.
            ProgressBarAnimation anim = new ProgressBarAnimation(_progBar, oldPerc, newPerc);
            anim.Duration = 1000;
            _progBar.StartAnimation(anim);
        }

        private void Initialize()
        {
            Inflate(Context, Resource.Layout.CtrlFlightTime, this);
            _lblElapsed = FindViewById<TextView>(Resource.Id.lblElapsed);
            _lblRemaining = FindViewById<TextView>(Resource.Id.lblRemaining);
            _progBar = FindViewById<ProgressBar>(Resource.Id.progBar);
            _progBar.Max = 10000;
        }
    }
}
