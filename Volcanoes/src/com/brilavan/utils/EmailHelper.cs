/*
 * Opens an app chooser with a prefilled feedback email to a fixed address. The subject holds the
 * app name, the version name and a feedback label. The body holds the device model, the Android
 * release, and the registration token when one is stored.
 */
using Android.App;
using Android.Content;
using Android.OS;

using Volcanoes;

using Android.Content.PM;

namespace com.brilavan.utils
{
    public class EmailHelper
    {
        private const string infoEmail = "info@feedback.example";

        public static void CreateFeedbackEmail(Activity context)
        {
            Intent emailIntent = new Intent(Intent.ActionSend);
            emailIntent.PutExtra(Intent.ExtraEmail, new string[] { infoEmail });

            string version = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
            string os = Build.VERSION.Release;
            string model = Build.Model;
            string registrationId = Setting.GetSetting("RegistrationId");
            string token = string.Empty;
            // The token line is added only when a registration id exists.
            if (!string.IsNullOrEmpty(registrationId))
            {
                token = "\nToken: " + registrationId;
            }

            string subject = context.Resources.GetString(Resource.String.App_Translated_Name) + " " + version + " - " + context.Resources.GetString(Resource.String.Feedback_Volcanoes);
            // The body looks like "<model> | Android: <release>", then the optional token line,
            // then a blank line for the user's text.
            string body = string.Format("{0} | Android: {1}", model, os) + token + "\n\n";

            emailIntent.PutExtra(Intent.ExtraSubject, subject);
            emailIntent.PutExtra(Intent.ExtraText, body);
            // The message/rfc822 type narrows the chooser to apps that handle email.
            emailIntent.SetType("message/rfc822");

            context.StartActivity(Intent.CreateChooser(emailIntent, "Send Email Using: "));
        }
    }
}
