/*
 * Turns a push payload dictionary into an Android notification that opens HomeView with the
 * payload as intent extras. The alert entry supplies the text and is required. The optional sound
 * entry picks a raw resource, the channel id and the channel name. On Android O and later, sound
 * and vibration live on a notification channel built per sound; on older versions they are set on
 * the notification itself. Every notification uses the same id, so a new one replaces the one
 * already shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Microsoft.AppCenter.Crashes;
using Volcanoes.Shared.Android;
using Uri = Android.Net.Uri;

namespace com.brilavan.volcanoes.Helpers
{
    class NotificationHelper : ContextWrapper
    {
        public const string CHANNEL_ID = "my_notification_channel";
        public const int NOTIFICATION_ID = 100;
        NotificationManager _manager;
        /// <summary>
        /// Shared by the channel and by the pre-O notification, so both vibrate the same way.
        /// </summary>
        readonly long[] _vibratePattern = new long[] { 500L };

        public NotificationHelper(Context context) : base(context)
        {

        }

        /// <summary>
        /// Fetched from the system on first use and reused afterwards.
        /// </summary>
        NotificationManager Manager
        {
            get
            {
                if (_manager == null)
                {
                    _manager = (NotificationManager)GetSystemService(NotificationService);
                }
                return _manager;
            }
        }

        internal void CreateNotification(IDictionary<String, String> data)
        {
            const int pendingIntentId = NOTIFICATION_ID;

            var intent = new Intent(this, typeof(HomeView));
            // ClearTop closes activities above an existing HomeView instead of stacking another
            // one.
            intent.AddFlags(ActivityFlags.ClearTop);

            //add keys/values to intent for App processing
            foreach (var key in data.Keys)
            {
                intent.PutExtra(key, data[key]);
            }

            // OneShot lets this pending intent be sent only once.
            var pendingIntent = PendingIntent.GetActivity(this, pendingIntentId, intent, PendingIntentFlags.OneShot);

            var title = Resources.GetString(Resource.String.app_name); ;

            var message = string.Empty;
            if (data.Keys.Contains("alert"))
            {
                message = data["alert"];
            }
            else
            {
                // Without an alert there is nothing to show, so the error is reported to App
                // Center and no notification is posted.
                Crashes.TrackError(new Exception("CreateNotification error, missing key: alert"));
                return;
            }

            var sound = string.Empty;
            string soundFile = null;
            Uri defaultSoundUri = null;
            if (data.Keys.Contains("sound"))
            {
                sound = data["sound"];
                if (!string.IsNullOrEmpty(sound))
                {
                    // Drops the extension: for example, raw/siren.mp3 gives raw/siren and a
                    // resource URI under the app package ending in raw/siren. A file part that is
                    // blank or ends with nil or none clears both sound values, which makes the
                    // notification silent.
                    soundFile = sound.Split('.')[0];
                    if (string.IsNullOrWhiteSpace(soundFile) || soundFile.EndsWith("nil", StringComparison.OrdinalIgnoreCase) || soundFile.EndsWith("none", StringComparison.OrdinalIgnoreCase))
                    {
                        sound = null;
                        soundFile = null;
                    }
                    if (soundFile != null)
                        defaultSoundUri = Uri.Parse("android.resource://" +
                                        Android.App.Application.Context.PackageName + "/" + soundFile);
                }
            }

            // The channel id and name both depend on the sound because Android fixes a channel's
            // sound once the channel exists, so each sound needs its own channel.
            var channelId = GetChannelId(sound, soundFile);

            var channelName = GetChannelName(sound, title);

            CreateNotificationChannel(channelId, sound, defaultSoundUri, channelName, message);

            // Lollipop and later get the drawable small icon, while older versions use the app
            // icon.
            var defaultIconId = Resource.Mipmap.Icon;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                defaultIconId = Resource.Drawable.ic_small_icon;
            }
            var color = Color.Rgb(113, 168, 1);
            var notif = new NotificationCompat.Builder(this, channelId).SetSmallIcon(defaultIconId).SetColor((int)color).SetContentTitle(title).SetContentText(message).SetAutoCancel(true).SetContentIntent(pendingIntent).Build();

            // From O on, sound and vibration come from the channel configured above.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                Manager.Notify(NOTIFICATION_ID, notif);
            }
            else
            {
                //android is a little bit buggy, to play right sound - you have to do it like this:
                notif.Defaults = NotificationDefaults.Sound | NotificationDefaults.Vibrate;
                // No sound clears every default. A custom URI keeps default vibration but sets the
                // explicit pattern and sound. Otherwise the system default sound and vibration
                // apply.
                if (string.IsNullOrEmpty(sound))
                {
                    notif.Defaults = 0;
                }
                else if (defaultSoundUri != null)
                {
                    notif.Defaults = NotificationDefaults.Vibrate;
                    notif.Vibrate = _vibratePattern;
                    notif.Sound = defaultSoundUri;
                }
                NotificationManagerCompat.From(this).Notify(NOTIFICATION_ID, notif);
            }
        }

        string GetChannelId(string soundValue, string customSound)
        {
            // For example, an empty sound gives my_notification_channel_empty and raw/Siren gives
            // my_notification_channel_siren; any other case keeps the plain base id.
            var channelId = CHANNEL_ID;

            if (string.IsNullOrWhiteSpace(soundValue))
            {
                channelId += "_empty";
            }
            else if (!string.IsNullOrWhiteSpace(customSound))
            {
                if (customSound.StartsWith("raw/"))
                {
                    customSound = customSound.Replace("raw/", "_");
                }
                channelId += customSound.ToLowerInvariant();
            }
            return channelId;
        }

        string GetChannelName(string customSound, string appName)
        {
            // Starts from the app name and adds a localized sound label when one is found, giving
            // for example AppName - Siren; any exception leaves just the app name.
            var channelName = appName;

            try
            {
                var displayName = AlertSoundHelper.AlertSoundByFilename(customSound);

                // raw/silent.mp3 is labelled Vibration whatever the lookup returned.
                if ("raw/silent.mp3".Equals(customSound, StringComparison.OrdinalIgnoreCase))
                {
                    displayName = "Vibration";
                }

                if (displayName != null)
                {
                    // English label words are replaced by the matching localized strings.
                    displayName = displayName.Replace("None", Android.App.Application.Context.GetString(Resource.String.MapAlertSoundNone));
                    displayName = displayName.Replace("Vibration", Android.App.Application.Context.GetString(Resource.String.MapAlertSoundVibration));
                    displayName = displayName.Replace("Tri-tone", Android.App.Application.Context.GetString(Resource.String.MapAlertSoundTritone));
                    displayName = displayName.Replace("Siren", Android.App.Application.Context.GetString(Resource.String.MapAlertSoundSiren));
                    displayName = displayName.Replace("Alert", Android.App.Application.Context.GetString(Resource.String.MapAlertSoundAlert));
                    displayName = displayName.Replace("Beep", Android.App.Application.Context.GetString(Resource.String.MapAlertSoundBeep));
                    displayName = displayName.Replace("Emergency", Android.App.Application.Context.GetString(Resource.String.MapAlertSoundEmergency));
                }

                if (displayName != null)
                {
                    channelName = appName + " - " + displayName;
                }

            }
            catch (Exception)
            {
            }

            return channelName;
        }

        void CreateNotificationChannel(string channelId, string soundValue, Uri soundUri, string channelName, string desc)
        {
            if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                //Notification channels apply to API 26 and above
                return;
            }

            NotificationChannel notificationChannel = null;
            try
            {
                // Lookup errors are ignored and treated as if no channel exists.
                notificationChannel = Manager.GetNotificationChannel(channelId);
            }
            catch (Exception) { }

            if (notificationChannel == null)
            {
                notificationChannel = new NotificationChannel(channelId, channelName, NotificationImportance.Default)
                {
                    Description = desc
                };
            }
            else
            {
                // An existing channel is updated in place; Android applies name and description
                // changes but keeps the sound and vibration the channel was created with.
                notificationChannel.Name = channelName;
                notificationChannel.Importance = NotificationImportance.Default;
                notificationChannel.Description = desc;
            }

            // An empty sound value makes the channel fully silent, with no vibration.
            if (string.IsNullOrEmpty(soundValue))
            {
                //silent
                notificationChannel.EnableVibration(false);
                notificationChannel.SetSound(null, null);
            }
            else
            {
                notificationChannel.EnableVibration(true);
                notificationChannel.SetVibrationPattern(_vibratePattern);
                // Without a URI the channel keeps the system default sound, with vibration
                // enabled.
                if (soundUri != null)
                {
                    var attributes = new AudioAttributes.Builder().SetContentType(AudioContentType.Sonification).SetUsage(AudioUsageKind.Notification).Build();
                    notificationChannel.SetSound(soundUri, attributes);
                }

            }

            Manager.CreateNotificationChannel(notificationChannel);

        }

    }
}
