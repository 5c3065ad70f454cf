/*
 * Each check asks InAppBillingHelper about every product id that unlocks the feature: the
 * feature's own item, then the packs that include it. Both packs cover the ad-free and ash items.
 * Only the pro pack covers location alerts and pro features, so the base pack alone unlocks
 * neither.
 */
using System.Linq;
using com.brilavan.volcanoes.Helpers;

namespace com.brilavan.volcanoes
{
    /// <summary>
    /// The store's product ids and the purchase checks. Each check also counts the pack that
    /// InAppBillingHelper.BuyProductAsync sells in the item's place.
    /// </summary>
    public class SettingsActivity
    {
        /// <summary>
        /// The checks below look these exact strings up through InAppBillingHelper, and
        /// VaacListFragment buys the ash item by its id, so each string must stay equal to the
        /// store's id.
        /// </summary>
        public const string InAppPurchaseAdFreeProductId = "volcanoes_adfree";
        public const string InAppPurchaseAshProductId = "volcanoes_ash";
        public const string InAppPurchaseAlertProductId = "volcanoes_alert";
        public const string InAppPurchasePackProductId = "volcanoes_pack";
        public const string InAppPurchaseLocationAlertsProductId = "volcanoes_location_alerts";
        public const string InAppPurchaseProFeaturesProductId = "volcanoes_pro_features";
        public const string InAppPurchaseProPackProductId = "volcanoes_pro_pack";

        /// <summary>
        /// Only stored; no purchase check reads it.
        /// </summary>
        public static bool UnlockForTesting { get; set; }

        public static bool IsAdFreeItemPurchased()
        {
            return IsAnyPurchased(InAppPurchaseAdFreeProductId, InAppPurchasePackProductId, InAppPurchaseProPackProductId);
        }

        public static bool IsAshItemPurchased()
        {
            return IsAnyPurchased(InAppPurchaseAshProductId, InAppPurchasePackProductId, InAppPurchaseProPackProductId);
        }

        public static bool IsLocationAlertsPurchased()
        {
            return IsAnyPurchased(InAppPurchaseLocationAlertsProductId, InAppPurchaseProPackProductId);
        }

        public static bool IsProFeaturesPurchased()
        {
            return IsAnyPurchased(InAppPurchaseProFeaturesProductId, InAppPurchaseProPackProductId);
        }

        /// <summary>
        /// Any stops at the first id that the billing helper reports as bought, so later ids are
        /// not queried; an empty id list gives false.
        /// </summary>
        static bool IsAnyPurchased(params string[] productIds)
        {
            return productIds.Any(InAppBillingHelper.IsItemPurchased);
        }
    }
}
