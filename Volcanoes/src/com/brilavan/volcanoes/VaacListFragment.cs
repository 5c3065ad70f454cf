/*
 * Each OnCreateView inflates the grid, starts the ad when needed and calls LoadData. LoadData
 * fetches the advisories, stores them in items and only then sets the adapter. The adapter and the
 * tap handler both index that one list, so a tapped position maps to the row shown. A tap either
 * passes the advisory to VaacDetailsActivity through its static Item or builds a purchase question
 * priced from the billing helper.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidHUD;
using com.brilavan.utils;
using com.brilavan.volcanoes.Helpers;
using Volcanoes;

namespace com.brilavan.volcanoes
{
    /// <summary>
    /// The latest ash advisories; a tap opens the advisory when the ash item is purchased and
    /// offers the purchase otherwise.
    /// </summary>
    public class VaacListFragment : AndroidX.Fragment.App.Fragment
    {
        List<VaacRecordItem> items;

        public VaacListFragment()
        {
            // RetainInstance keeps this object across configuration changes such as rotation.
            // OnCreateView still runs again each time and reloads the list.
            RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            Activity.Title = Resources.GetString(Resource.String.vaac_title);
            var view = inflater.Inflate(Resource.Layout.Activities, null);
            var grid = view.FindViewById<GridView>(Resource.Id.gridView);
            grid.ItemClick += GridOnItemClick;

            if (!SettingsActivity.IsAdFreeItemPurchased())
            {
                AdMobHelper.StartAdMob(view.FindViewById<LinearLayout>(Resource.Id.layoutAdMob), Activity);
            }

            LoadData(grid);
            return view;
        }

        /// <summary>
        /// Returns to OnCreateView at the first await, so the view is shown under the loading
        /// overlay before any data arrives.
        /// </summary>
        async void LoadData(GridView grid)
        {
            AndHUD.Shared.Show(Activity, Resources.GetString(Resource.String.loading) + "...", -1, MaskType.Clear);
            items = await VaacRepository.GetLocations();
            AndHUD.Shared.Dismiss(Activity);

            // GetLocations returns an empty list when the feed cannot be read.
            if ((items?.Count ?? 0) == 0)
            {
                MessageBoxHelper.Show(Activity, Resources.GetString(Resource.String.ErrorReadingFeed), Resources.GetString(Resource.String.Error));
                return;
            }
            // The adapter gets this same list, so positions in GridOnItemClick match the rows.
            // When the load fails no adapter is set, and no row can be tapped.
            grid.Adapter = new VaacAdapter(Activity, items);
        }

        void GridOnItemClick(object sender, AdapterView.ItemClickEventArgs itemClickEventArgs)
        {
            var item = items[itemClickEventArgs.Position];
            // The ash check also accepts either pack, so owners of a pack go straight to the
            // details.
            if (SettingsActivity.IsAshItemPurchased())
            {
                VaacDetailsActivity.Item = item;
                StartActivity(new Intent(Activity, typeof(VaacDetailsActivity)));
                return;
            }

            // The same prompt as the ash-alert button on the details screen.
            Action<bool> onAgree = async flag => { if (flag) await InAppBillingHelper.BuyProductAsync(SettingsActivity.InAppPurchaseAshProductId, Activity); };
            // With a known price, the price fills the asktopurchase text, and a space goes in
            // front of the result. That text then fills the question's first placeholder. With no
            // price, a null price becomes an empty string there through string.Format.
            var price = InAppBillingHelper.GetProductLocalizedPrice(SettingsActivity.InAppPurchaseAshProductId);
            if (!string.IsNullOrEmpty(price))
                price = string.Format(" " + Resources.GetString(Resource.String.asktopurchase), price);
            var title = Resources.GetString(Resource.String.makeapurchase);
            var question = Resources.GetString(Resource.String.VAACUpgradeMessage);
            MessageBoxHelper.Show(Activity, onAgree, string.Format(question, price), title, MessageBoxButton.YesNo);
        }
    }
}
