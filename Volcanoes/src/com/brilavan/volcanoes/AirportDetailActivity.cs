/*
 * Shows the details of the one airport held in the static SelectedAirport, which a caller must set
 * before this activity starts. OnCreate fills the views through SetContent, which in turn shows or
 * hides the distance row and the two link buttons. Both buttons open InfoActivity with the link
 * passed as the "Url" extra. Ads start only when the ad-free item has not been bought.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Volcanoes;
using Android.Widget;
using MyApplication = com.brilavan.utils.MyApplication;
using LocationHelper = com.brilavan.utils.LocationHelper;
using Android.Views;
using BrilaVan.Utils;
using com.brilavan.volcanoes.Helpers;

namespace com.brilavan.volcanoes
{
    [Activity(Label = "AirportDetail", ParentActivity = typeof(HomeView), LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "com.brilavan.volcanoes.HomeView")]
    public class AirportDetailActivity : BaseActivity
    {
        protected override int LayoutResource
        {
            get
            {
                return Resource.Layout.airport_detail;
            }
        }

        /// <summary>
        /// Static, so every instance of this activity shares it. The click handlers read it when
        /// tapped, not when they are attached, so a change made in between opens the new airport's
        /// link.
        /// </summary>
        public static Airport SelectedAirport {get;set;}

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // With no airport there is nothing to show, so the title, the content and the ads are
            // all skipped and the layout stays unfilled.
            if (SelectedAirport == null)
            {
                return;
            }
            Title = Resources.GetString(Resource.String.eruptiveVolcano);

            SetContent();

            if (!SettingsActivity.IsAdFreeItemPurchased())
            {
                com.brilavan.utils.AdMobHelper.StartAdMob(FindViewById<LinearLayout>(Resource.Id.adFrameLayout), this);
            }
        }

        private void SetContent()
        {
            FindViewById<TextView>(Resource.Id.nameTextView).Text = SelectedAirport.Name;
            FindViewById<TextView>(Resource.Id.ICAO_TextView).Text = SelectedAirport.ICAO;
            FindViewById<TextView>(Resource.Id.IATA_TextView).Text = SelectedAirport.IATA;
            FindViewById<TextView>(Resource.Id.cityTextView).Text = SelectedAirport.Municipality;
            FindViewById<TextView>(Resource.Id.countryTextView).Text = SelectedAirport.Country;

            // Elevation and runway length both go through MainHelper, so they follow the app's
            // current length units.
            FindViewById<TextView>(Resource.Id.elevationTextView).Text = MainHelper.GetLengthInCurrentMeasurementUnitsAsText(SelectedAirport.Elevation);
            FindViewById<TextView>(Resource.Id.runwayLenghtTextView).Text = MainHelper.GetLengthInCurrentMeasurementUnitsAsText(SelectedAirport.LongestRunwayLength);
            // "n0" adds group separators and no decimals, so 1234567 shows as "1,234,567" under an
            // English culture; the separator follows the current culture.
            FindViewById<TextView>(Resource.Id.passengersTextView).Text = string.Format("{0:n0}", SelectedAirport.Passengers2016);
            SetDistanceToAirport();
            SetShowMoreButton();
            SetOpenWebsiteButton();
        }

        private void SetDistanceToAirport()
        {
            TextView distanceTextView = FindViewById<TextView>(Resource.Id.distanceToAirportTextBox);

            // && binds tighter than ||, so the row is hidden when either the device position or
            // the airport position is exactly (0, 0). Either one counts as unknown.
            if (LocationHelper.CurrentLatitude == 0 && LocationHelper.CurrentLongitude == 0 || SelectedAirport.Longitude == 0 && SelectedAirport.Latitude == 0)
            {
                FindViewById<LinearLayout>(Resource.Id.distanceToAirportLayout).Visibility = ViewStates.Gone;
                return;
            }

            double distance = DistanceHelper.GetDistanceHaversineKm(LocationHelper.CurrentLatitude, LocationHelper.CurrentLongitude, SelectedAirport.Latitude, SelectedAirport.Longitude);
            // A zero distance hides the row too, so a "0" distance is never shown.
            if (distance == 0)
            {
                FindViewById<LinearLayout>(Resource.Id.distanceToAirportLayout).Visibility = ViewStates.Gone;
                return;
            }
            // dis starts at 0 and is passed by ref; the unit chosen by UseNauticalMiles sets the
            // value that is shown.
            double dis = 0;
            DistanceHelper.CurrentMeasurementUnit(MapFragment.UseNauticalMiles, distance, ref dis);

            // Distances under one unit keep 2 decimals; longer ones are cut down to whole units, so
            // 12.9 shows as 12.
            if (dis < 1)
            {
                dis = Math.Round(dis, 2);
            }
            else
            {
                // The cast truncates toward zero rather than rounding.
                dis = (int)dis;
            }
            distanceTextView.Text = dis.ToString() + " " + MeasurementHelper.GetCurrentMeasurementUnitAsText(MapFragment.UseNauticalMiles);
            // The row is made visible explicitly, so it shows whenever a usable distance exists.
            FindViewById<LinearLayout>(Resource.Id.distanceToAirportLayout).Visibility = ViewStates.Visible;
        }

        private void SetShowMoreButton()
        {
            Button detailButton = FindViewById<Button>(Resource.Id.showDetailButton);

            // A blank or whitespace-only WikiPage hides the button instead of attaching a handler.
            if (!string.IsNullOrEmpty(SelectedAirport.WikiPage.Trim()))
            {
                detailButton.Click += (object sender, EventArgs e) => {

                    Intent itent = new Intent(this, typeof(InfoActivity));
                    itent.PutExtra("Url", SelectedAirport.WikiPage);
                    StartActivity(itent);
                };
            }
            else
            {
                detailButton.Visibility = ViewStates.Gone;
            }

        }
        /// <summary>
        /// Follows the same pattern as SetShowMoreButton, using WebSite in place of WikiPage.
        /// </summary>
        private void SetOpenWebsiteButton()
        {
            Button websiteButton = FindViewById<Button>(Resource.Id.websiteButton);

            if (!string.IsNullOrEmpty(SelectedAirport.WebSite.Trim()))
            {
                websiteButton.Click += (object sender, EventArgs e) =>
                {
                    Intent itent = new Intent(this, typeof(InfoActivity));
                    itent.PutExtra("Url", SelectedAirport.WebSite);
                    StartActivity(itent);
                };
            }
            else
            {
                websiteButton.Visibility = ViewStates.Gone;
            }
        }
    }
}
