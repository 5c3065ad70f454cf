/*
 * Fills the detail layout from the static Item, which this class never clears. A start without a
 * newly set Item therefore shows the advisory set last. When VaacRepository knows a page for the
 * advisory's VAAC, the page button opens it in InfoActivity; otherwise the button is removed.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using com.brilavan.utils;
using Volcanoes;

namespace com.brilavan.volcanoes
{
    /// <summary>
    /// One ash advisory, from the static Item, which must be set before the activity starts.
    /// </summary>
    [Activity(Label = "@string/vaac_title", ParentActivity = typeof(HomeView))]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "com.brilavan.volcanoes.HomeView")]
    public class VaacDetailsActivity : BaseActivity
    {
        protected override int LayoutResource => Resource.Layout.VaacDetails;

        public static VaacRecordItem Item { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // With no Item, the screen keeps the empty layout from base.OnCreate, with no title,
            // no content and no ad.
            if (Item == null)
                return;

            Title = Item.Volcano;
            SetContent();

            // Ads load only when neither the ad-free item nor a pack that covers it is owned.
            if (!SettingsActivity.IsAdFreeItemPurchased())
            {
                AdMobHelper.StartAdMob(FindViewById<LinearLayout>(Resource.Id.adFrameLayout), this);
            }
        }

        void SetContent()
        {
            FindViewById<TextView>(Resource.Id.txtVolcano).Text = Item.Volcano;
            FindViewById<TextView>(Resource.Id.txtVaac).Text = Item.Vaac;
            FindViewById<TextView>(Resource.Id.txtReceived).Text = Item.Received.ToLocalTime().ToString("dd MMM yyyy HH:mm");
            FindViewById<TextView>(Resource.Id.txtAviationColorCode).Text = Item.AviationColorCode;
            FindViewById<TextView>(Resource.Id.txtPsn).Text = Item.PsnCoord.ToString();
            FindViewById<TextView>(Resource.Id.txtArea).Text = Item.Area;
            FindViewById<TextView>(Resource.Id.txtInfoSource).Text = Item.InfoSource;
            FindViewById<TextView>(Resource.Id.txtEruptionDetails).Text = Item.EruptionDetails;
            FindViewById<TextView>(Resource.Id.txtRmk).Text = Item.Rmk;

            var vaacPage = FindViewById<Button>(Resource.Id.btnVaacPage);
            // A null or empty URL means the VAAC has no page, so the button is set to Gone, which
            // hides it and takes no space.
            var url = VaacRepository.GetVaacUrl(Item.Vaac);
            if (!string.IsNullOrEmpty(url))
            {
                // The lambda captures this url, so the page opened is the one looked up now, even
                // if Item is replaced later.
                vaacPage.Click += (sender, e) =>
                {
                    var intent = new Intent(this, typeof(InfoActivity));
                    // The page address travels under the extra key "Url", so the receiving
                    // activity must read that same key.
                    intent.PutExtra("Url", url);
                    StartActivity(intent);
                };
            }
            else
            {
                vaacPage.Visibility = ViewStates.Gone;
            }
        }
    }
}
