/*
 * Supplies a current position. It first tries the last known fix of the best provider. If there is
 * none, it starts single location updates and returns the latest position cached in static fields.
 * The listener updates those fields only when a new fix is more accurate than the cached one. If
 * fine-location permission is missing, it asks for it through HomeView.Instance and starts no
 * updates on that call.
 */
using Android.Content;
using Android.Content.PM;
using Android.Gms.Maps.Model;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using System;

using com.brilavan.volcanoes;

namespace com.brilavan.utils
{
    public class LocationHelper
    {
        /// <summary>
        /// Set for the length of StartRequestLocation and cleared in its finally, so it only turns
        /// away a call made while another is still running.
        /// </summary>
        private static bool _permissionAlreadyRequested;

        public class LocationListener : Java.Lang.Object, ILocationListener
        {
            public void OnLocationChanged(Location location)
            {
                // CurrentLocationAccuracy starts at int.MaxValue, so the first fix with any finite
                // accuracy is accepted; later ones only when they are more accurate.
                if (location.Accuracy < CurrentLocationAccuracy)
                {
                    CurrentLatitude = location.Latitude;
                    CurrentLongitude = location.Longitude;
                    // Accuracy is rounded up, for example 12.3 becomes 13, so a later fix of 12.9
                    // still counts as more accurate.
                    CurrentLocationAccuracy = (int)Math.Ceiling(location.Accuracy);
                }
            }

            public void OnProviderDisabled(string provider)
            {
            }

            public void OnProviderEnabled(string provider)
            {
            }

            public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
            {
            }
        }

        public static bool IsLocationEnabled()
        {
            LocationManager lm = (LocationManager)MyApplication.AppContext.GetSystemService(Context.LocationService);
            // Location counts as enabled when either GPS or network is on.
            if (!lm.IsProviderEnabled(LocationManager.GpsProvider) && !lm.IsProviderEnabled(LocationManager.NetworkProvider))
            {
                return false;
            }
            return true;
        }

        public static LatLng GetCurrentLocation()
        {
            LocationManager lManager = (LocationManager)MyApplication.AppContext.GetSystemService(Context.LocationService);
            Criteria criteria = new Criteria();

            // Passing false lets a disabled provider be chosen as well, and its last known
            // location may then be null.
            var provider = lManager.GetBestProvider(criteria, false);
            Android.Locations.Location location = null;

            if (!string.IsNullOrEmpty(provider))
            {
                location = lManager.GetLastKnownLocation(provider);
            }

            if (location != null)
            {
                return new LatLng(location.Latitude, location.Longitude);
            }

            //if location is not available at the moment, start GPS receiver
            StartRequestLocation();

            // The updates arrive later, so this returns the cached fields, which are (0, 0) until
            // a fix has been received.
            return new LatLng(CurrentLatitude, CurrentLongitude);
        }

        public static double CurrentLatitude = 0;
        public static double CurrentLongitude = 0;
        /// <summary>
        /// int.MaxValue stands for no fix yet, so the first real fix is always accepted.
        /// </summary>
        public static int CurrentLocationAccuracy = int.MaxValue;

        public static void StartRequestLocation()
        {
            if (_permissionAlreadyRequested)
            {
                return;
            }

            try
            {
                _permissionAlreadyRequested = true;
                LocationManager lManager = (LocationManager)MyApplication.AppContext.GetSystemService(Context.LocationService);

                if (ContextCompat.CheckSelfPermission(HomeView.Instance, Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
                {
                    // Request code 1 is used. Updates start only on a later call once the
                    // permission is granted.
                    ActivityCompat.RequestPermissions(HomeView.Instance, new string[] { Android.Manifest.Permission.AccessFineLocation }, 1);
                    return;
                }

                // With a null Looper, each single update is delivered on the calling thread's
                // looper. Each listener keeps only a more accurate fix.
                lManager.RequestSingleUpdate(LocationManager.GpsProvider, new LocationListener(), null);
                lManager.RequestSingleUpdate(LocationManager.NetworkProvider, new LocationListener(), null);
                lManager.RequestSingleUpdate(LocationManager.PassiveProvider, new LocationListener(), null);
            }
            catch (System.Exception ex)
            {
            }
            finally
            {
                _permissionAlreadyRequested = false;
            }
        }
    }
}
