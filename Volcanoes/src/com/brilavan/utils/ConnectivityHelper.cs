/*
 * Reports whether there is an active network and it is connected. No active network counts as not
 * connected.
 */
using Android.Net;

namespace com.brilavan.utils
{
    public class ConnectivityHelper
    {
        public static bool IsNetworkConnected()
        {
            // This relies on MyApplication.OnCreate having stored the context first.
            ConnectivityManager cm = (ConnectivityManager)MyApplication.AppContext.GetSystemService(Android.Content.Context.ConnectivityService);
            NetworkInfo activeNetwork = cm.ActiveNetworkInfo;
            if (activeNetwork != null && activeNetwork.IsConnected)
            {
                return true;
            }
            return false;
        }
    }
}
