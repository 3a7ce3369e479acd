using System.Net;
using Android.Graphics;

namespace Elvevik {
	partial class ElvevikService {
		/// <summary>
		/// Downloads an image and decodes it; null when the answer is not an image.
		/// </summary>
		static Bitmap DownloadBitmapFromUrl(string url) {
			using (var webClient = new WebClient()) {
				var bytes = webClient.DownloadData(url);
				return BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
			}
		}
	}
}
