using System.Collections.Generic;
using Android.App;
using Firebase.Messaging;
using Volcanoes;
using Volcanoes.Shared;

namespace com.brilavan.volcanoes
{
    /// <summary>
    /// Registers the device's push token at the alert server and turns pushes into notifications.
    /// </summary>
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        public static void EnsureTokenRegistration()
        {
            RegisterToken(Firebase.Iid.FirebaseInstanceId.Instance.Token);
        }

        public override void OnNewToken(string token)
        {
            RegisterToken(token);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            new Helpers.NotificationHelper(this).CreateNotification(message.Data);
        }

        /// <summary>
        /// Registers the token at each start and on each new token (the alert server takes the same
        /// token again), so a registration that failed is made again, and stores it.
        /// </summary>
        static void RegisterToken(string token)
        {
            if (string.IsNullOrEmpty(token))
                return;
            TokenRegistrationHelper.Register(new List<string> { GeoNamesHelper.GetAppLanguage() }, token, "android");
            HomeView.RegistrationId = token;
        }
    }
}
