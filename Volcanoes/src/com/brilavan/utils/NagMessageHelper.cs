/*
 * Checks for a server-side message and shows it in a dialog. Each call reads the last-checked
 * date, saves today's date, fetches the message on the thread pool, and shows it on the UI thread.
 * The dialog has OK and Cancel when the message has a link, and OK only when it does not. The
 * activity passed in is kept in a static field for use by the background work.
 */
using Android.App;
using Android.Content;
using Android.Net;

using BrilaVan.Marketing;

using com.brilavan.volcanoes;

using Flurry.Analytics;

using System;
using System.Threading;

namespace com.brilavan.utils
{
    public class NagMessageHelper
    {
        private const string LAST_CHECKED_DATE = "Last Checked Nag Message Date";
        /// <summary>
        /// Replaced on every call; the dialog uses whichever activity was passed in last.
        /// </summary>
        private static Activity _context;

        public static void ShowNagMessageIfAvailable(string applicationId, Activity context)
        {
            _context = context;
            try
            {
                string lastCheckedDateString = Setting.GetSetting(LAST_CHECKED_DATE);

                // With no stored date the check uses now. A failed parse leaves DateTime.MinValue,
                // because TryParse sets that on failure.
                DateTime lastCheckedDate = DateTime.Now;
                if (lastCheckedDateString != null)
                {
                    DateTime.TryParse(lastCheckedDateString, out lastCheckedDate);
                }

                // Today's date is saved before the fetch, so a failed fetch still moves the date
                // forward.
                Setting.SetSetting(LAST_CHECKED_DATE, DateTime.Now.ToString("dd MMM yyyy"));

                // The surrounding try covers only queuing the work, not the work item itself.
                ThreadPool.QueueUserWorkItem(state =>
                {
                    NagMessageResponse response = SystemServiceHelper.GetNagMessageRest(applicationId, lastCheckedDate);
                    if (response != null)
                    {
                        DisplayNagMessage(response.Url, response.Message);
                    }
                });
            }
            catch (Exception ex)
            {
            }
        }

        private static void DisplayNagMessage(string link, string message)
        {
            // The dialog and the browser launch must run on the UI thread.
            _context.RunOnUiThread(() =>
            {
                FlurryAgent.LogEvent("Displayed nag message");

                // OK with a link opens it in a browser. OK with no link returns without logging.
                // Cancel logs that the link was not followed.
                Action<bool> selectAction = new Action<bool>(delegate (bool ok)
                {
                    if (ok)
                    {
                        if (string.IsNullOrEmpty(link))
                        {
                            return;
                        }
                        Intent browserIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(link.Trim()));
                        _context.StartActivity(browserIntent);
                        FlurryAgent.LogEvent("Went to nag message URL");
                    }
                    else
                    {
                        FlurryAgent.LogEvent("Did not go to nag message URL");
                    }
                });

                if (!string.IsNullOrEmpty(link))
                {
                    MessageBoxHelper.Show(_context, selectAction, message, string.Empty, MessageBoxButton.OKCancel);
                }
                else
                {
                    MessageBoxHelper.Show(_context, selectAction, message, string.Empty, MessageBoxButton.OK);
                }
            });
        }
    }
}
