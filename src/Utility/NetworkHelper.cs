/*
 * Reports whether an active network exists and is connected, as read from the platform
 * connectivity service; missing network info counts as offline.
 */
using Android.Content;
using Android.Net;

namespace Elvevik.Utility
{
	static class NetworkHelper
	{
		public static bool IsConnectedToInternet()
		{
			var connectivityManager = (ConnectivityManager)ElvevikApp.AppContext.GetSystemService(Context.ConnectivityService);
			var networkInfo = connectivityManager.ActiveNetworkInfo;
			return networkInfo != null && networkInfo.IsConnected;
		}
	}
}
