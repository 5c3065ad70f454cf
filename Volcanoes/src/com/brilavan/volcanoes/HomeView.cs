/*
 * Hosts the app's main navigation: the activity sets up billing, then wires a navigation drawer
 * whose items map to numbered positions. ListItemClicked turns each position into a fragment
 * swapped into the content frame, or into a separate activity for the pro features. Purchases come
 * back through the billing helper, which calls PurchaseCallbackAction to hide the banner, and
 * through OnActivityResult. The activity also exposes itself as a static Instance and keeps the
 * push registration id in settings. A second activity fetches a list of other apps on a worker
 * thread and shows it in a grid that opens each app's link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;

using AndroidX.DrawerLayout.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.Fragment.App;

using AndroidHUD;
using BrilaVan.Marketing;
using com.brilavan.adapters;
using com.brilavan.utils;
using Volcanoes;
using Volcanoes.Shared;
using Volcanoes.Shared.Android;
using Flurry.Analytics;
using com.brilavan.volcanoes.Helpers;
using Google.Android.Material.Navigation;

namespace com.brilavan.volcanoes
{
    /// <summary>
    /// SingleTop means that launching this activity while it is already on top reuses it instead of
    /// stacking a second copy.
    /// </summary>
    [Activity(Label = "@string/volcanoes", MainLauncher = false, LaunchMode=Android.Content.PM.LaunchMode.SingleTop)]
    public class HomeView : BaseActivity
    {
        private DrawerLayout drawerLayout;

        public const string ApplicationId = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// Set in OnCreate only after billing setup finishes, so Instance reads null before then
        /// and afterwards keeps pointing at the most recently created activity.
        /// </summary>
        private static HomeView _instance;
        private NavigationView navigationView;

        protected override int LayoutResource
        {
            get
            {
                return Resource.Layout.HomeView;
            }
        }

        /// <summary>
        /// Passed to the billing helper as its callback. It hides the ad container only when the
        /// ad-free item is owned and that view exists in the current layout.
        /// </summary>
        internal void PurchaseCallbackAction()
        {
            Console.WriteLine(@"UpdateUiForPurchases");
            if (SettingsActivity.IsAdFreeItemPurchased())
            {
                var adView = FindViewById(Resource.Id.adView) as LinearLayout;
                if (null != adView)
                {
                    adView.Visibility = Android.Views.ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// Declared async void so billing setup can be awaited. base.OnCreate, the title and the
        /// helpers run first, while the drawer wiring, the first fragment and _instance all wait
        /// until setup completes.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Title = Resources.GetString(Resource.String.home_title);
            AssetsHelper.ApplicationContext = ApplicationContext;
            AlertSoundHelper.SetVibration(ApplicationContext);

            // Lists every in-app product id that is handed to the billing helper.
            var itemIdList = new[] { SettingsActivity.InAppPurchaseAdFreeProductId, SettingsActivity.InAppPurchaseAshProductId,
            SettingsActivity.InAppPurchaseAlertProductId, SettingsActivity.InAppPurchasePackProductId,
            SettingsActivity.InAppPurchaseLocationAlertsProductId, SettingsActivity.InAppPurchaseProFeaturesProductId, 
            SettingsActivity.InAppPurchaseProPackProductId};
            await InAppBillingHelper.StartSetupAsync(itemIdList, PurchaseCallbackAction);

            drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.ic_menu_white_24dp);
            navigationView = (NavigationView) FindViewById(Resource.Id.nav_view);
            // Each drawer item maps to a ListItemClicked position and then closes the drawer. The
            // SO2 item uses position 10 rather than following menu order, so keep this switch and
            // the one in ListItemClicked in step when adding items.
            navigationView.NavigationItemSelected += (sender, e) => {
                switch (e.MenuItem.ItemId)
                {
                    case Resource.Id.nav_home:
                        ListItemClicked(0);
                        drawerLayout.CloseDrawers();
                        break;
                    case Resource.Id.nav_list:
                        ListItemClicked(1);
                        drawerLayout.CloseDrawers();
                        break;
                    case Resource.Id.nav_favorites:
                        ListItemClicked(2);
                        drawerLayout.CloseDrawers();
                        break;
                    case Resource.Id.nav_search:
                        ListItemClicked(3);
                        drawerLayout.CloseDrawers();
                        break;
                    case Resource.Id.nav_vaac:
                        ListItemClicked(4);
                        drawerLayout.CloseDrawers();
                        break;
                    case Resource.Id.nav_so2:
                        ListItemClicked(10);
                        drawerLayout.CloseDrawers();
                        break;
                    case Resource.Id.nav_pro:
                        ListItemClicked(5);
                        drawerLayout.CloseDrawers();
                        break;
                    case Resource.Id.nav_stay:
                        ListItemClicked(6);
                        drawerLayout.CloseDrawers();
                        break;
                    case Resource.Id.nav_faq:
                        ListItemClicked(7);
                        drawerLayout.CloseDrawers();
                        break;
                    case Resource.Id.nav_about:
                        ListItemClicked(8);
                        drawerLayout.CloseDrawers();
                        break;
                    case Resource.Id.nav_followers:
                        ListItemClicked(9);
                        drawerLayout.CloseDrawers();
                        break;
                }
                
            };

            // On recreation the fragment manager restores the fragment that was shown, so the map
            // is added only on a fresh start.
            if (savedInstanceState == null)
                ListItemClicked(0);

            _instance = this;

            // Uses the same application id that MoreAppsActivity sends when fetching other apps.
            NagMessageHelper.ShowNagMessageIfAvailable(ApplicationId, this);


            // Check Play Services
            if (IsPlayServicesAvailable())
            {
                // Token registration runs only when Google Play Services reports success.
                MyFirebaseMessagingService.EnsureTokenRegistration();
            }
        }

        public static HomeView Instance
        {
            get
            {
                return _instance;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Builds a new fragment for the position and replaces whatever is in content_frame.
        /// Position 5 opens the pro features activity instead and returns before any transaction.
        /// </summary>
        public void ListItemClicked(int position)
        {
            AndroidX.Fragment.App.Fragment fragment = null;

            switch (position)
            {
                case 0:
                    fragment = new MapFragment();
                    break;
                case 1:
                    fragment = new ListFragment();
                    break;
                case 2:
                    fragment = new FavoritesFragment();
                    break;
                case 3:
                    // Sets the shared static search type to volcanoes before the fragment is
                    // created.
                    SearchFragment.CurrentType = SearchFragment.Type.Volcanoes;
                    fragment = new SearchFragment();
                    break;
                case 4:
                    fragment = new VaacListFragment();
                    break;
                case 5:
                    var intent = new Intent(this, typeof(ProFeaturesAtivity));
                    StartActivity(intent);
                    return;
                case 6:
                    fragment = new StayInTouchFragment();
                    break;
                case 7:
                    fragment = new FAQFragment();
                    break;
                case 8:
                    fragment = new AboutFragment();
                    break;
                case 9:
                    fragment = new LocationsFragment();
                    break;
                case 10:
                    fragment = new SO2ListFragment();
                    break;
            }

            // CommitAllowingStateLoss lets the replace go through even after the activity state
            // has been saved. That can happen here because the first call runs only after the
            // awaited billing setup.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.content_frame, fragment).CommitAllowingStateLoss();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The home button shows the menu icon set in OnCreate, so it opens the drawer from the
            // start edge instead of navigating up.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                drawerLayout.OpenDrawer((int) GravityFlags.Start);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // The billing helper receives every result. Any Ok result, whatever its request code,
            // hides ads on the map fragment and logs a purchase.
            InAppBillingHelper.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok)
            {
                MapFragment.Instance.HideAds();
                FlurryAgent.LogEvent("Purchase was successful");
            }

        }

        /// <summary>
        /// Has no backing field: each read and each write goes through the stored setting under the
        /// RegistrationId key.
        /// </summary>
        public static string RegistrationId
        {
            get { return Setting.GetSetting("RegistrationId"); }
            set { Setting.SetSetting("RegistrationId", value); }
        }

        protected override void OnDestroy()
        {
            // Releases the billing connection before the base teardown.
            InAppBillingHelper.Disconnect();

            base.OnDestroy();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            try
            {
                // Request code 1 restarts location requests without consulting the grant results,
                // and any exception is discarded.
                if (requestCode == 1)
                    LocationHelper.StartRequestLocation();

            }
            catch (Exception)
            {
            }
        }

        public bool IsPlayServicesAvailable()
        {
            // Returns true only for Success; any other status, whether or not the user can resolve
            // it, yields false.
            int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != Android.Gms.Common.ConnectionResult.Success)
            {
                Android.Gms.Common.GoogleApiAvailability.Instance.IsUserResolvableError(resultCode);
                return false;
            }
            else
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Both the ParentActivity attribute and the support-library metadata name HomeView, so up
    /// navigation returns there.
    /// </summary>
    [Activity(Label = "@string/more_apps", ParentActivity = typeof(HomeView))]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "com.brilavan.volcanoes.HomeView")]
    public class MoreAppsActivity : BaseActivity
    {
        /// <summary>
        /// Filled on the worker thread in OnCreate and indexed by GridOnItemClick. The click
        /// handler is attached only after the list is loaded, so grid positions line up with list
        /// entries.
        /// </summary>
        private List<AppInfo> list;

        protected override int LayoutResource
        {
            get
            {
                return Resource.Layout.MoreAppsLayout;
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The black-masked loading overlay stays up until the UI-thread callback dismisses it,
            // on both the empty path and the filled path.
            AndHUD.Shared.Show(this, Resources.GetString(Resource.String.Loading) + @"...", -1, MaskType.Black);
            // The fetch runs on a pool thread, and the views are touched only inside
            // RunOnUiThread.
            ThreadPool.QueueUserWorkItem(a=> 
            {
                list = SystemServiceHelper.GetMoreAppsRest(HomeView.ApplicationId).ToList();
                RunOnUiThread(()=> {

                    if (list == null || list.Count == 0)
                    {
                        MessageBoxHelper.Show(this, b => { }, Resources.GetString(Resource.String.NoApps), "", MessageBoxButton.OK);
                    }
                    else
                    {
                        var grid = FindViewById<GridView>(Resource.Id.gridView);
                        grid.Adapter = new MoreAppsAdapter(this, list);
                        grid.ItemClick += GridOnItemClick;
                    }
                    AndHUD.Shared.Dismiss(this);
                });
            });
        }

        private void GridOnItemClick(object sender, AdapterView.ItemClickEventArgs itemClickEventArgs)
        {

            var intent = new Intent(Intent.ActionView);
            // The clicked position indexes the same list the adapter was built from, and that
            // entry's Url opens in whatever app handles ACTION_VIEW.
            intent.SetData(Android.Net.Uri.Parse(list[itemClickEventArgs.Position].Url));
            StartActivity(intent);

            FlurryAgent.LogEvent("Went to Google Play from More Apps screen");
        }
    }
}
