/*
 * Adds a banner ad to a given layout, requests an ad for it, and logs the start to analytics.
 * Nothing is created or logged when the layout is null.
 */
using Android.App;
using Android.Gms.Ads;
using Android.Widget;
using static Android.Gms.Ads.AdSize;

namespace com.brilavan.utils
{
    public class AdMobHelper
    {
        public static void StartAdMob(LinearLayout parent, Activity context)
        {
            if (parent == null)
            {
                return;
            }

            AdView adView = new AdView(context);
            adView.AdSize = Banner;
            adView.AdUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";

            // The ad view is drawn in software rather than on a hardware layer.
            adView.SetLayerType(Android.Views.LayerType.Software, null);
            parent.AddView(adView);
            AdRequest.Builder builder = new AdRequest.Builder();
            adView.LoadAd(builder.Build());

            Flurry.Analytics.FlurryAgent.LogEvent("Started AdMob");
        }
    }
}
