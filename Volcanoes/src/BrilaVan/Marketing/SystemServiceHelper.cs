/*
 * Fetches marketing content for an app id from a hosted REST service: a list of other apps, a nag
 * message and a coming-soon notice. Each method builds a URL under one fixed base and runs
 * RestWebService.GetDataAsync on a thread-pool task. It then blocks on Result, so the caller gets
 * a plain value and waits for the whole request. Every failure is swallowed: the app list falls
 * back to an empty array, and the other two fall back to null.
 */
using System;
using System.Threading.Tasks;
using BrilaVan.Utils;

namespace BrilaVan.Marketing
{
    public class SystemServiceHelper
    {
        private const string sHostedServiceUrl = "http://system.app-services.example/api"; 

        #region MoreApps

        public static AppInfo[] GetMoreAppsRest(string appId)
        {

            string url = sHostedServiceUrl + string.Format("/moreapps/{0}", appId);

            // The await runs inside Task.Run, so its continuation does not need the caller's
            // synchronization context while Result blocks.
            return Task.Run(async () =>
            {
                try
                {
                    return await RestWebService.GetDataAsync<AppInfo[]>(new Uri(url));
                }
                catch(Exception)
                {
                    // An empty array rather than null lets callers iterate the result without a
                    // null check.
                    return new AppInfo[]{};
                }
            }).Result;
        }

        #endregion //More Apps

        #region Nag

        public static NagMessageResponse GetNagMessageRest(string appId, DateTime lastDate)
        {
            // The "s" format gives a sortable yyyy-MM-ddTHH:mm:ss value with no time zone part.
            string url = sHostedServiceUrl + string.Format("/nagmessage/{0}?lastDisplayedDate={1}", appId, lastDate.ToString("s"));
            return Task.Run(async () =>
            {
                try
                {
                    return await RestWebService.GetDataAsync<NagMessageResponse>(new Uri(url));
                }
                catch(Exception)
                {
                    return null;
                }
            }).Result;
        }
        #endregion // NAG

        #region ComingSoon

        public static ComingSoonResponse GetComingSoonRest(string appId, DateTime lastDate, bool noImage = false, DateTime? expiresAfterDate = null)
        {
            string url = sHostedServiceUrl + string.Format("/soon/{0}?lastDisplayedDate={1}&noImage={2}", appId, lastDate.ToString("s"), noImage);
            // The expiresAfterDate parameter is added only when a value is given; bool formatting
            // writes noImage as True or False.
            if(expiresAfterDate != null)
                    url = sHostedServiceUrl + string.Format("/soon/{0}?lastDisplayedDate={1}&noImage={2}&expiresAfterDate={3}", appId, lastDate.ToString("s"), noImage, ((DateTime)expiresAfterDate).ToString("s"));

            return Task.Run(async () =>
            {
                try
                {
                    return await RestWebService.GetDataAsync<ComingSoonResponse>(new Uri(url));
                }
                catch(Exception)
                {
                    return null;
                }
            }).Result;
        }
        #endregion // ComingSoon
    }
}
