/*
 * Wraps the in-app billing plugin for Android: it loads product details and owned purchases, runs
 * purchases, and answers whether a product is owned. Its state sits in static fields shared by
 * every caller: the cached products, the last fetched purchases and a UI refresh callback.
 * StartSetupAsync must run first, because MakePurchaseAsync refuses any product missing from the
 * cached list. Ownership is also written to local settings per product id, so IsItemPurchased can
 * answer from settings alone. Each store call connects, works and disconnects in a finally block,
 * and billing exceptions are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using com.brilavan.utils;
using Plugin.InAppBilling;

namespace com.brilavan.volcanoes.Helpers
{
    class InAppBillingHelper
    {
        /// <summary>
        /// Loaded once by GetProductsAsync and kept for the life of the process; stays null until a
        /// non-empty product list arrives.
        /// </summary>
        static List<InAppBillingProduct> _products;
        /// <summary>
        /// Replaced by each successful purchase query; null until the first one.
        /// </summary>
        static List<InAppBillingPurchase> _purchases;
        /// <summary>
        /// Stored by StartSetupAsync and invoked again after every successful purchase.
        /// </summary>
        private static Action _refreshUiAction;

        internal static async Task StartSetupAsync(string[] productIds, Action refreshUiAction)
        {
            // Products are loaded before purchases, and the callback runs after both finish, even
            // when either store call failed.
            _refreshUiAction = refreshUiAction;
            await GetProductsAsync(productIds);
            await GetPurchasedItemsAsync();

            if (refreshUiAction != null)
            {
                refreshUiAction();
            }
        }

        internal static bool IsItemPurchased(string productId)
        {
            var flag = false;
            var settingService = new DroidSettingService();
            try
            {
                // The setting and the cached purchase list are ORed, so either one saying owned is
                // enough, and neither can turn the other's true into false.
                flag |= settingService.GetSetting<bool>(productId, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to reading setting " + productId + " with error: " + ex.Message);
                // When the first read throws, the read is retried with the last argument set to
                // false; a second failure is not caught.
                flag |= settingService.GetSetting<bool>(productId, false);
            }

            if (_purchases != null)
            {
                flag |= _purchases.Any(x => x.ProductId == productId);
            }
            return flag;
        }

        internal static async Task<bool> BuyProductAsync(string productId, Android.Content.Context context)
        {

            // The pro pack itself is bought straight away, and the real purchase outcome is
            // returned.
            if (productId == SettingsActivity.InAppPurchaseProPackProductId)
            {
                return await MakePurchaseAsync(productId);
            }
            // Runs after the dialog closes. When the user agrees, the request is redirected to the
            // bundle shown in the dialog: the pack, pro features and location alerts ids map to
            // the pro pack, and any other id maps to the pack.
            Action<bool> callback = async (flag) =>
            {
                if (flag)
                {
                    var actualProdId = SettingsActivity.InAppPurchasePackProductId;
                    if (productId == SettingsActivity.InAppPurchasePackProductId
                        || productId == SettingsActivity.InAppPurchaseProFeaturesProductId
                        || productId == SettingsActivity.InAppPurchaseLocationAlertsProductId)
                    {
                        actualProdId = SettingsActivity.InAppPurchaseProPackProductId;
                    }
                    productId = actualProdId;
                }
                await MakePurchaseAsync(productId);
            };

            // The dialog advertises the same product the callback will buy, with matching text;
            // for example, a location alerts id shows the pro upgrade message priced for the pro
            // pack.
            var actualProd = SettingsActivity.InAppPurchasePackProductId;
            var resourceString = MyApplication.AppContext.Resources.GetString(Resource.String.UnlockProFeaturesMessage);

            if (productId == SettingsActivity.InAppPurchasePackProductId || productId == SettingsActivity.InAppPurchaseProFeaturesProductId || productId == SettingsActivity.InAppPurchaseLocationAlertsProductId)
            {
                actualProd = SettingsActivity.InAppPurchaseProPackProductId;
                resourceString = MyApplication.AppContext.Resources.GetString(Resource.String.PurchaseProUpgradeMessage);
            }
            var price = GetProductLocalizedPrice(actualProd);
            // When no price is cached, the message is formatted with an empty string in place of
            // the cost clause.
            if (!string.IsNullOrEmpty(price))
            {
                price = string.Format(" " + MyApplication.AppContext.Resources.GetString(Resource.String.PurchaseCostsString), price);
            }

            var title = MyApplication.AppContext.Resources.GetString(Resource.String.Upgrade);
            var message = string.Format(resourceString, price);
            MessageBoxHelper.Show(context, callback, message, title, MessageBoxButton.YesNo);
            // Returns false at once because any purchase happens later in the dialog callback;
            // callers learn of it through the refresh callback.
            return false;
        }

        internal static string GetProductLocalizedPrice(string productId)
        {
            // Prefers the store's localized price and falls back to the original price. Gives an
            // empty string when products are not loaded or the id is unknown.
            var localized = string.Empty;

            if (_products != null)
            {
                var product = _products.FirstOrDefault(e => e.ProductId == productId);
                if (product != null)
                {
                    if (!string.IsNullOrWhiteSpace(product.LocalizedPrice))
                    {
                        return product.LocalizedPrice;
                    }

                    return product.OriginalPrice;
                }
            }
            return localized;
        }

        internal static void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data)
        {

        }

        internal static void MarkItemAsPurchased(string productId, bool flag)
        {
            var settingService = new DroidSettingService();
            try
            {
               
                // Written under the product id, the same key IsItemPurchased reads; on failure the
                // write is retried with the last argument set to false.
                settingService.SetSetting<bool>(productId, flag, true);
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to writing setting " + productId + " with error: " + e.Message);
                settingService.SetSetting<bool>(productId, flag, false);
            }
        }
       
        internal static void Disconnect()
        {
        }

        #region Private methods

        private static async Task GetProductsAsync(string[] productIds)
        {
            // Only the first successful load is cached, and later calls return here without
            // contacting the store.
            if (_products != null)
                return;


            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync();
                // The early return still passes through finally, so the connection is closed.
                if (!connected)
                {
                    //Couldn't connect
                    return;
                }

                var productsInfo = await billing.GetProductInfoAsync(ItemType.InAppPurchase, productIds);
                // A null or empty answer leaves _products null, so a later call will try again.
                if (productsInfo != null && productsInfo.Any())
                {
                    _products = new List<InAppBillingProduct>();
                    foreach (var prod in productsInfo)
                    {
                        _products.Add(prod);
                    }
                }
            }
            catch (InAppBillingPurchaseException)
            {
            }
            catch (System.Exception)
            {
            }
            finally
            {
                await billing.DisconnectAsync();
            }
        }

        private static async Task GetPurchasedItemsAsync()
        {

            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync();
                if (connected)
                {
                    //check purchases
                    var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase);

                    // A null answer keeps the previous _purchases, and those are then marked again
                    // below.
                    if (purchases != null)
                    {
                        _purchases = new List<InAppBillingPurchase>();
                        if (purchases.Any())
                        {
                            foreach (var purchase in purchases)
                            {
                                _purchases.Add(purchase);
                            }
                        }
                    }
                    // Copies store ownership into local settings so IsItemPurchased keeps
                    // returning true from settings alone.
                    MarkItemsAsPurchased(_purchases);
                }
            }
            catch (InAppBillingPurchaseException)
            {
            }
            catch (System.Exception)
            {
            }
            finally
            {
                await billing.DisconnectAsync();
            }

        }

        private static void MarkItemsAsPurchased(List<InAppBillingPurchase> purchases)
        {
            if (purchases == null)
            {
                return;
            }
            foreach (var purchase in purchases)
            {
                Console.WriteLine("Mark item as purchased: " + purchase.ProductId);
                MarkItemAsPurchased(purchase.ProductId, true);
            }
        }

        private static async Task<bool> MakePurchaseAsync(string productId)
        {
            //try to purchase item
            if (_products == null)
            {
                // Nothing can be bought until GetProductsAsync has cached products, and an id
                // missing from that list is rejected the same way below.
                return false;
            }
            if (productId == null)
            {
                return false;
            }
            if (_products.FirstOrDefault(x => x.ProductId == productId) == null)
            {
                return false;
            }

            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync();
                if (!connected)
                {
                    //we are offline or can't connect, don't try to purchase
                    return false;
                }

                // Null means no verification object is passed to the plugin.
                IInAppBillingVerifyPurchase verifyPurchase = null;
                var purchase = await billing.PurchaseAsync(productId, ItemType.InAppPurchase, verifyPurchase);

                //possibility that a null came through.
                if (purchase != null)
                {
                    //purchased!
                    if (purchase.State == PurchaseState.Purchased)
                    {
                        // The purchase token is acknowledged first, then purchases are reloaded
                        // and the UI is refreshed. Any other state, or a null purchase, ends in
                        // false.
                        await billing.AcknowledgePurchaseAsync(purchase.PurchaseToken);
                        await OnProductPurchasedAsync(purchase.ProductId);
                        return true;
                    }
                }

            }
            catch (InAppBillingPurchaseException)
            {
            }
            catch (System.Exception)
            {
            }
            finally
            {
                await billing.DisconnectAsync();
            }
            return false;
        }

        private static async Task OnProductPurchasedAsync(string productId)
        {
            Console.WriteLine("Successfully purchased item {0}", productId);

            // Re-queries the store so the new item lands in _purchases and in settings before the
            // UI callback reads them.
            await GetPurchasedItemsAsync();

            if (_refreshUiAction != null)
                _refreshUiAction();
        }

        private static async Task<bool> ConsumePurchase(InAppBillingPurchase purchase)
        {
            if (purchase == null)
            {
                return false;
            }

            var billing = CrossInAppBilling.Current;
            try
            {
                var connected = await billing.ConnectAsync();
                if (!connected)
                {
                    //we are offline or can't connect, don't try to purchase
                    return false;
                }

                if (purchase.State == PurchaseState.Purchased)
                {
                    return await Plugin.InAppBilling.CrossInAppBilling.Current.ConsumePurchaseAsync(purchase.ProductId, purchase.PurchaseToken);
                }
            }
            catch (InAppBillingPurchaseException)
            {
            }
            catch (System.Exception)
            {
            }
            finally
            {
                await billing.DisconnectAsync();
            }
            return false;
        }
        #endregion

        public InAppBillingHelper()
        {
        }
    }

    public static class ReservedTestProductIDs
    {
        public const string Purchased = "android.test.purchased";
        public const string Canceled = "android.test.canceled";
        public const string Refunded = "android.test.refunded";
        public const string Unavailable = "android.test.item_unavailable";
    }
}
