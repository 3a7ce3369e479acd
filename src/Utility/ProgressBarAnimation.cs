/*
 * Animates a progress bar: the animation framework calls ApplyTransformation with a time running
 * from 0 to 1, and the progress is set in proportion.
 */
using Android.Views.Animations;
using Android.Widget;

namespace Elvevik.Utility
{
	/// <summary>
	/// Moves a progress bar's progress from one value to another.
	/// </summary>
	class ProgressBarAnimation : Animation
	{
		private readonly ProgressBar _progressBar;
		private readonly int _from;
		private readonly int _to;

		public ProgressBarAnimation(ProgressBar progressBar, int from, int to)
		{
			_progressBar = progressBar;
			_from = from;
			_to = to;
		}

		protected override void ApplyTransformation(float interpolatedTime, Transformation t)
		{
			base.ApplyTransformation(interpolatedTime, t);
			// From 20 to 80 at time 0.5 gives 20 + 60 * 0.5 = 50; the cast to int truncates any
			// fraction.
			_progressBar.Progress = (int)(_from + (_to - _from) * interpolatedTime);
		}
	}
}
