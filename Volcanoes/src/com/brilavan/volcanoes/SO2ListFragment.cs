/*
 * Shows SO2 regions in a grid. OnStart loads them through SO2Repository behind a progress overlay
 * and binds them to SO2Adapter. When WasBack is set, that one start skips loading and clears the
 * flag. Pull-to-refresh reuses the same Reload. Tapping a region opens SO2DetailActivity when pro
 * features are owned, handing the region over through a static field; otherwise a yes/no dialog
 * offers the purchase.
 */
using Android.Content;
using Android.OS;
using AndroidX.Fragment.App;
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using AndroidHUD;
using com.brilavan.volcanoes.Helpers;
using Xamarin.Essentials;
using Volcanoes;
using System.Collections.Generic;
using VolcanoService.DataContracts;
using com.brilavan.utils;
using AndroidX.SwipeRefreshLayout.Widget;
using Flurry.Analytics;
using AppCenter = Microsoft.AppCenter.AppCenter;
using AppCenterAnalytics = Microsoft.AppCenter.Analytics.Analytics;
using AppCenterCrashes = Microsoft.AppCenter.Crashes.Crashes;

namespace com.brilavan.volcanoes
{
    public class SO2ListFragment  : Fragment 
    { 
        private List<SO2RegionResponse> Regions;
        private SwipeRefreshLayout SwipeControl;

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Xamarin.Essentials is given the activity and saved state before use; permission
            // results reach it through OnRequestPermissionsResult.
            Xamarin.Essentials.Platform.Init(Activity, savedInstanceState);
        }
        bool IsDataLoaded
        {
            get
            {
                // A null list, before any load or after a failed first load, and an empty list
                // both count as not loaded.
                return (Regions?.Count ?? 0) != 0;
            }
        }
        
        /// <summary>
        /// Static, so it is shared by every instance. When true, the next OnStart clears it and
        /// skips reloading, which keeps the current grid.
        /// </summary>
        public static bool WasBack { get; set; }
  
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            Activity.Title = Resources.GetString(Resource.String.so2_title);

            HasOptionsMenu = true;

            View view = inflater.Inflate(Resource.Layout.SO2ListLayout, null);

            SetContent(view);

            // Ads load into the ad container only while the ad-free item is not owned.
            if (!SettingsActivity.IsAdFreeItemPurchased())
            {
                AdMobHelper.StartAdMob(view.FindViewById<LinearLayout>(Resource.Id.linearAds), Activity);
            }
            return view;
        }

        private void SetContent(View view)
        {
            var listview = view.FindViewById<GridView>(Resource.Id.gridview);

            // A new view comes with each OnCreateView, so the click and refresh handlers are
            // attached to that fresh view.
            listview.ItemClick += GridOnItemClick;
            

            var buyPro = view.FindViewById<Button>(Resource.Id.btn_buy);
            if (!SettingsActivity.IsProFeaturesPurchased())
            {
                var text = InAppBillingHelper.GetProductLocalizedPrice(SettingsActivity.InAppPurchaseProFeaturesProductId);
                if (!string.IsNullOrEmpty(text))
                    text = string.Format(" " + Resources.GetString(Resource.String.button_use), text);
                buyPro.SetText(Resources.GetString(Resource.String.buy_volcanoes_plus) + text, TextView.BufferType.Normal);
                buyPro.Click += BuyButton_Click;
            }
            else
            {
                buyPro.Visibility = ViewStates.Gone;
            }

            //get control to support pull to refresh
            SwipeControl = view.FindViewById<SwipeRefreshLayout>(Resource.Id.refresher);
            SwipeControl.Refresh += SwipeContainer_Refresh;
        }

        private async void SwipeContainer_Refresh(object sender, EventArgs e)
        {
            // The swipe spinner is stopped right away; the progress overlay in Reload shows
            // loading instead.
            SwipeControl.Refreshing = false;
            await Reload();
        }

        private async void BuyButton_Click(object sender, EventArgs e)
        {
            await InAppBillingHelper.BuyProductAsync(SettingsActivity.InAppPurchaseProFeaturesProductId, Activity);
            FlurryAgent.LogEvent("Started to purchase pro features");
        }

        private void GridOnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (SettingsActivity.IsProFeaturesPurchased())
            {
                var intent = new Intent(Activity, typeof(SO2DetailActivity));

                // The region goes through a static field before the activity starts. Position
                // indexes Regions directly, matching the grid because the adapter is built from
                // that same list.
                SO2DetailActivity.Region = Regions[e.Position];

                StartActivity(intent);
            }
            else
            {
                // A true result from the dialog starts the purchase; any other result does
                // nothing.
                Action<bool> Result = async flag =>
                {
                    if (flag)
                        await InAppBillingHelper.BuyProductAsync(SettingsActivity.InAppPurchaseProFeaturesProductId, Activity);
                    return;
                };
                var text = InAppBillingHelper.GetProductLocalizedPrice(SettingsActivity.InAppPurchaseProFeaturesProductId);
                if (!string.IsNullOrEmpty(text))
                    text = string.Format(" " + Resources.GetString(Resource.String.button_use), text);
                var title = Resources.GetString(Resource.String.buy_volcanoes_plus);
                var message = Resources.GetString(Resource.String.need_pro_features);
                // The need_pro_features message is formatted with the price text, which is empty
                // when the store gave no price.
                MessageBoxHelper.Show(Activity, Result,
                    string.Format(message, text), title, MessageBoxButton.YesNo);

            }
        }
        
        public override async void OnStart()
        {
            base.OnStart();

            if (WasBack)
            {
                WasBack = false;
                return;
            }

            await  Reload();
        }

        private async Task Reload()
        {
            AndHUD.Shared.Show(Activity, Resources.GetString(Resource.String.loading) + "...", -1, MaskType.Clear, null, null, true);

            await LoadData();

            AndHUD.Shared.Dismiss(Activity);

            // The adapter is replaced only when regions arrived; otherwise the grid keeps its
            // previous adapter.
            if (IsDataLoaded)
            {
                Activity.FindViewById<GridView>(Resource.Id.gridview).Adapter = new SO2Adapter(Activity, Regions.Cast<object>().ToList());
            }
        }

        private async Task LoadData()
        {
            try
            {
                // A failure leaves Regions unchanged: null on the first load, or the previous list
                // after a refresh. In the refresh case IsDataLoaded stays true, so no error is
                // shown.
                Regions = await SO2Repository.GetRegionsAsync();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to download SO2 regions: " + ex.Message);
            }

            if (!IsDataLoaded)
            {
                // The error dialog is posted to the UI thread because it can follow an awaited
                // download.
                Activity.RunOnUiThread(() =>
                {
                    MessageBoxHelper.Show(Activity, Resources.GetString(Resource.String.cannot_download_data), Resources.GetString(Resource.String.message_title_an_error_occured));
                });
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
