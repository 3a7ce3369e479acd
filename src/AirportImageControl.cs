/*
 * Shows a zoomable airport image with a title and instructions, and hides all three views when
 * there is no image. Update decodes the bytes through a memory stream into a bitmap for the
 * PhotoView.
 */
using System.IO;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using ImageViews.Photo;

namespace Elvevik
{
	class AirportImageControl : RelativeLayout
	{
		private TextView _lblTitle;
		private TextView _lblInstructions;
		private PhotoView _photoView;

		public AirportImageControl(Context context) : 
			this (context, null)
		{
		}

		public AirportImageControl (Context context, IAttributeSet attrs) :
			base (context, attrs)
		{
			Initialize ();
		}

		public AirportImageControl (Context context, IAttributeSet attrs, int defStyleAttr) :
			base (context, attrs, defStyleAttr)
		{
			Initialize ();
		}

		public void Update(byte[] imgBytes)
		{
			// Null bytes set all three views to Gone so they take no layout space; any other value
			// makes them visible.
			_lblTitle.Visibility = (imgBytes == null ? ViewStates.Gone : ViewStates.Visible);
			_lblInstructions.Visibility = (imgBytes == null ? ViewStates.Gone : ViewStates.Visible);
			_photoView.Visibility = (imgBytes == null ? ViewStates.Gone : ViewStates.Visible);
			if (imgBytes != null)
			{
				// The stream exists only to feed the decoder and is disposed as soon as the bitmap
				// is set.
				using (MemoryStream stream = new MemoryStream(imgBytes))
				{
					Bitmap bitmap = BitmapFactory.DecodeStream(stream);
					_photoView.SetImageBitmap(bitmap);
				}
			}
		}

		private void Initialize()
		{
			View.Inflate(Context, Resource.Layout.AirportDetailsImage, this);

			_lblTitle = FindViewById<TextView>(Resource.Id.detailsImageTitle);
			_lblInstructions = FindViewById<TextView>(Resource.Id.detailsImageFooter);
			_photoView = FindViewById<PhotoView>(Resource.Id.detailsImage);
		}
	}
}
