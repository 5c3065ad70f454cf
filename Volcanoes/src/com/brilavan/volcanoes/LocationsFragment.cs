/*
 * Shows the saved locations in a grid and lets the options menu switch the grid into an edit state
 * through the static LocationsAdapter.IsChangeState. Tapping a location opens LocationEditAtivity
 * only when the grid is not in the edit state and location alerts have been bought; otherwise the
 * tap shows a purchase prompt. A buy button with the localized price appears until the purchase
 * exists. RetainInstance keeps this fragment instance across configuration changes.
 */
using System;
using Android.App;
using AndroidX.Fragment.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Volcanoes.DataContracts;
using Volcanoes.Shared.Android.Helpers;
using com.brilavan.volcanoes.Helpers;

namespace com.brilavan.volcanoes
{
    public class LocationsFragment : AndroidX.Fragment.App.Fragment
    {
        GridView LocationsTable;
        /// <summary>
        /// Holds the list LocationHelper.Locations returns when the fragment is constructed;
        /// assigning a List copies only the reference.
        /// </summary>
        List<Volcanoes.DataContracts.Location> Items = LocationHelper.Locations;
        public IMenu Menu { get; private set; }
        public LocationsFragment() { RetainInstance = true; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            HasOptionsMenu = true;
            Activity.Title = Resources.GetString(Resource.String.locations);
            HasOptionsMenu = true;
            // Inflated with no parent; the fragment attaches the returned view itself.
            var view = inflater.Inflate(Resource.Layout.locations_layout, null);
            SetContent(view);
            if (!SettingsActivity.IsAdFreeItemPurchased())
            {
                com.brilavan.utils.AdMobHelper.StartAdMob(view.FindViewById<LinearLayout>(Resource.Id.adFrameLayout), Activity);
            }
            return view;
        }

        void SetContent(View view)
        {
            LocationsTable = view.FindViewById<GridView>(Resource.Id.locationsGridViw);
            LocationsTable.Adapter = new LocationsAdapter(Activity, Items);
            LocationsTable.ItemClick += GridOnItemClick;
            Button buyButton = view.FindViewById<Button>(Resource.Id.buyButton);

            if (!SettingsActivity.IsLocationAlertsPurchased())
            {
                string price = InAppBillingHelper.GetProductLocalizedPrice(SettingsActivity.InAppPurchaseLocationAlertsProductId);
                // The price is appended only when the store returned one, so with no price the
                // button shows just the label.
                if (!string.IsNullOrEmpty(price))
                {
                    price = string.Format(" " + Resources.GetString(Resource.String.price), price);
                }

                buyButton.SetText(Resources.GetString(Resource.String.buyLocationAlerts) + price, TextView.BufferType.Normal);

                buyButton.Click += BuyButton_Click;
            }
            else
            {
                buyButton.Visibility = ViewStates.Gone;
            }

        }

        public override void OnResume()
        {
            // Redraws the rows on return, so edits made in LocationEditAtivity appear without
            // rebuilding the adapter.
            LocationsTable.InvalidateViews();
            base.OnResume();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Kept so ShowBaseMenu and ShowChangeMenu can change the items later.
            Menu = menu;
            inflater.Inflate(Resource.Menu.menu_locations, menu);
            ShowBaseMenu();
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Before the view exists there is no grid to refresh, so the item is reported as
            // handled.
            if (LocationsTable == null)
            {
                return true;
            }

            // The menu ids are checked one after another without else, and each toggles the static
            // edit flag shared with LocationsAdapter.
            if (item.ItemId == Resource.Id.action_editLocation)
            {
                LocationsAdapter.IsChangeState = true;
                ShowChangeMenu();
            }
            if (item.ItemId == Resource.Id.action_doneChanges)
            {
                LocationsAdapter.IsChangeState = false;
                ShowBaseMenu();
            }

            if (item.ItemId == Resource.Id.action_addLocation)
            {
                Intent searchLocationActivity = new Intent(Context, typeof(LocationSearchActivity));
                StartActivity(searchLocationActivity);
                // Returns before InvalidateViews, because adding a location changes no icons here.
                return base.OnOptionsItemSelected(item);
            }

            LocationsTable.InvalidateViews(); // update change icons.

            return base.OnOptionsItemSelected(item);
        }

        async void BuyButton_Click(object sender, EventArgs e)
        {
            await InAppBillingHelper.BuyProductAsync(SettingsActivity.InAppPurchaseLocationAlertsProductId, Activity);
            // Logged only after the awaited purchase flow returns.
            Flurry.Analytics.FlurryAgent.LogEvent("Started to purchase location alerts");
        }


        void GridOnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {

            // While editing, taps on rows do nothing here.
            if (LocationsAdapter.IsChangeState)
            {
                return;
            }
            if (!SettingsActivity.IsLocationAlertsPurchased())
            {
                // The purchase starts only when the dialog reports true through flag.
                Action<bool> buyAction = async (flag) =>
                 {
                     if (flag)
                     {
                         await InAppBillingHelper.BuyProductAsync(SettingsActivity.InAppPurchaseLocationAlertsProductId, Activity);
                     }
                 };

                string price = InAppBillingHelper.GetProductLocalizedPrice(SettingsActivity.InAppPurchaseLocationAlertsProductId);
                if (!string.IsNullOrEmpty(price))
                {
                    price = string.Format(" " + Resources.GetString(Resource.String.price), price);
                }
                string proPosition = Resources.GetString(Resource.String.proPosition);
                string premimAlertsDetail = Resources.GetString(Resource.String.premimAlertsDetail);

                MessageBoxHelper.Show(Activity, buyAction, string.Format(premimAlertsDetail, price), proPosition, MessageBoxButton.YesNo);
                return;
            }
            Intent editLocationActivity = new Intent(Activity, typeof(LocationEditAtivity));
            // The intent carries no data, so the chosen location goes through the static
            // LocationEditAtivity.Location, which must be set before StartActivity.
            LocationEditAtivity.Location = Items[(int)e.Position];
            StartActivity(editLocationActivity);
        }

        /// <summary>
        /// Items are addressed by index, so their order in menu_locations matters. In the base
        /// state item 2 shows with the editLocations title, and items 1 and 0 are hidden.
        /// </summary>
        void ShowBaseMenu()
        {
            if (Menu == null)
            {
                return;
            }
            IMenuItem doneMenuItem = Menu.GetItem(2);
            if (doneMenuItem != null)
            {
                doneMenuItem.SetVisible(true);
                doneMenuItem.SetTitle(Resource.String.editLocations);
            }

            IMenuItem editMenuItem = Menu.GetItem(1);
            if (editMenuItem != null)
            {
                editMenuItem.SetVisible(false);
            }

            IMenuItem cancelMenuItem = Menu.GetItem(0);
            if (cancelMenuItem != null)
            {
                cancelMenuItem.SetVisible(false);
            }
        }

        /// <summary>
        /// The edit state is the reverse: item 2 is hidden, item 1 shows a check icon and item 0
        /// shows a cancel icon.
        /// </summary>
        void ShowChangeMenu()
        {
            if (Menu == null)
            {
                return;
            }
            IMenuItem doneMenuItem = Menu.GetItem(2);
            if (doneMenuItem != null)
            {
                doneMenuItem.SetVisible(false);
            }

            IMenuItem editMenuItem = Menu.GetItem(1);
            if (editMenuItem != null)
            {
                editMenuItem.SetIcon(Resource.Drawable.CheckWhite);
                editMenuItem.SetVisible(true);
            }

            IMenuItem cancelMenuItem = Menu.GetItem(0);
            if (cancelMenuItem != null)
            {
                cancelMenuItem.SetIcon(Resource.Drawable.Cancel);
                cancelMenuItem.SetVisible(true);
            }
        }
    }
}
