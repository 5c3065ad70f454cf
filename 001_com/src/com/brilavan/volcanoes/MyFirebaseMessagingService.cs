using System;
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
        /// Registers only a token that differs from the stored one, and stores it once registered.
        /// </summary>
        static void RegisterToken(string token)
        {
            if (string.IsNullOrEmpty(token) || token == HomeView.RegistrationId)
                return;
            try
            {
                TokenRegistrationHelper.Register(new List<string> { GeoNamesHelper.GetAppLanguage() }, token, "android");
                HomeView.RegistrationId = token;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to register the push token: " + ex.Message);
            }
        }
    }
}
