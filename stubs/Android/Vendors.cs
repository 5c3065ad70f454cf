// Plain stand-ins for the vendor SDKs the app calls: Firebase messaging (one token per device data
// folder), Flurry and App Center (events and errors recorded), AndHUD (a progress overlay on the
// device's screen), Xamarin.Essentials' Platform, and the in-app billing store, which lists the
// app's products and prices from products.json and always answers unpaid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Android.StandIn;

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data) { Data = data; }
        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnNewToken(string token) { }
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>One token per device data folder, made on first use.</summary>
        public string Token
        {
            get
            {
                // The token is written and read on first use and OnNewToken is never called,
                // whereas Firebase can give null until a token is ready and reports new tokens to
                // the messaging service.
                var path = Path.Combine(Host.DataDir, "firebase_token");
                if (!File.Exists(path)) File.WriteAllText(path, "fcm-" + Guid.NewGuid().ToString("N"));
                return File.ReadAllText(path);
            }
        }
    }
}

namespace Flurry.Analytics
{
    public static class FlurryAgent
    {
        public static void LogEvent(string eventId) => Host.Record("analytics: " + eventId);
    }
}

namespace Microsoft.AppCenter
{
    public static class AppCenter { }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) => Host.Record("error reported: " + exception.Message);
    }
}

namespace AndroidHUD
{
    public enum MaskType { None = 1, Clear = 2, Black = 3 }

    public class AndHUD
    {
        public static AndHUD Shared { get; } = new AndHUD();

        /// <summary>
        /// Only the status is kept, and the timeout and callbacks are ignored, so the overlay stays
        /// until Dismiss, whereas AndHUD hides it once a given timeout passes.
        /// </summary>
        public void Show(Android.Content.Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, Action clickCallback = null, bool centered = true, Action cancelCallback = null)
            => Host.Hud = status ?? "";

        public void Dismiss(Android.Content.Context context = null) => Host.Hud = null;
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { }
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }
}

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase = 0, Subscription = 1 }
    public enum PurchaseState { Purchased = 0, Canceled = 1, Pending = 2, Unknown = 3 }
    public class InAppBillingPurchaseException : Exception { }

    public interface IInAppBillingVerifyPurchase { }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string Name { get; set; }
        public string LocalizedPrice { get; set; }
        public string OriginalPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync();
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null);
        Task<bool> AcknowledgePurchaseAsync(string purchaseToken);
        Task<bool> ConsumePurchaseAsync(string productId, string purchaseToken);
    }

    /// <summary>
    /// The store stand-in: no purchase completes and nothing is owned, except what a test's own
    /// call to <see cref="Store.MarkOwnedForTest"/> marks.
    /// </summary>
    public sealed class Store : IInAppBilling
    {
        static readonly HashSet<string> owned = new HashSet<string>();

        public static void MarkOwnedForTest(string productId) { lock (owned) owned.Add(productId); }

        static List<InAppBillingProduct> Catalogue()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "products.json");
            return JsonSerializer.Deserialize<List<InAppBillingProduct>>(File.ReadAllText(path));
        }

        public Task<bool> ConnectAsync() => Task.FromResult(true);
        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
            => Task.FromResult(Catalogue().Where(p => productIds.Contains(p.ProductId)));

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            lock (owned) return Task.FromResult(owned.Select(id => new InAppBillingPurchase { ProductId = id, PurchaseToken = "token-" + id, State = PurchaseState.Purchased }).ToList().AsEnumerable());
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null)
        {
            Host.Record("store: purchase of " + productId + " not completed");
            return Task.FromResult<InAppBillingPurchase>(null);
        }

        public Task<bool> AcknowledgePurchaseAsync(string purchaseToken) => Task.FromResult(false);
        public Task<bool> ConsumePurchaseAsync(string productId, string purchaseToken) => Task.FromResult(false);
    }

    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; } = new Store();
    }
}
