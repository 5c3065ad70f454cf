/*
 * Hosts a preference screen for pro options. The activity places ProFeaturesFragment in its
 * content container. The fragment fills the ring count, quake magnitude and ring radius list
 * preferences with generated entries and defaults. Toggling the nautical miles checkbox reruns
 * SetContent with the new value, which converts the radius into the chosen unit and rewrites its
 * text. The purchase entry is removed once pro features are owned; otherwise it shows the
 * localized price and starts a purchase when clicked.
 */
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Util;
using BrilaVan.Utils;
using System;
using System.Linq;
using com.brilavan.utils;
using com.brilavan.volcanoes.Helpers;
using Android.Preferences;
using Android.Content.Res;
using System.Globalization;
using Flurry.Analytics;

namespace com.brilavan.volcanoes
{
    [Activity(Label = "@string/pro_features", ParentActivity=typeof(HomeView))]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "com.brilavan.volcanoes.HomeView")]
    public class ProFeaturesAtivity : BaseActivity, ISharedPreferencesOnSharedPreferenceChangeListener
    {
        /// <summary>
        /// Set to the most recently created activity on every OnCreate and cleared when that
        /// activity is destroyed.
        /// </summary>
        public static ProFeaturesAtivity Instance;
        /// <summary>
        /// Layout resource handed to BaseActivity; OnCreate places the fragment into its content
        /// view.
        /// </summary>
        protected override int LayoutResource
        {
            get
            {
                return Resource.Layout.View_Toolbar_Content;
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Replace swaps out whatever the content container holds, so it ends up holding only
            // this new fragment.
            FragmentManager.BeginTransaction().Replace(Resource.Id.content, new ProFeaturesFragment()).Commit();
            
            Instance = this;
        }

        protected override void OnDestroy()
        {
            // A newer activity's OnCreate can run before this one's OnDestroy, so Instance is
            // cleared only if it still points here; otherwise the newer reference would be lost.
            if (Instance == this)
                Instance = null;
            base.OnDestroy();
        }

        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            
        }

        public class ProFeaturesFragment : PreferenceFragment
        {
            static string lastMeasure = "";
            public override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                Log.Info("args", "Arguments: " + Arguments);

                AddPreferencesFromResource(Resource.Xml.pro_preferences);
                
                // The first fill takes the nautical flag from MapFragment; later fills get the
                // checkbox's new value from the change handler.
                SetContent(MapFragment.UseNauticalMiles);
            }

            void SetContent(bool useNauticalmiles)
            {
                var prefs = MyApplication.AppContext.GetPrefs();

                var nauticalMilesPreference = (CheckBoxPreference)FindPreference("nautical_miles");
                // SetContent runs again on every checkbox change, so the handler is detached
                // before it is attached; otherwise handlers would pile up and each change would
                // rerun SetContent several times.
                nauticalMilesPreference.PreferenceChange -= NauticalPreference_PreferenceChange;
                nauticalMilesPreference.PreferenceChange += NauticalPreference_PreferenceChange;

                var radiiCount = (ListPreference)FindPreference("rings_count");
                // The listener copies the chosen value into the summary and returns true, so the
                // preference also stores it.
                radiiCount.OnPreferenceChangeListener = new PreferenceChangedListener();
                
                // Entries and stored values are the same strings, "1" through "10".
                var values = new string[10];
                for (int i = 1; i <= 10; i++)
                {
                    values[i - 1] = i.ToString();
                }
                radiiCount.SetEntries(values);
                radiiCount.SetEntryValues(values);

                // With no stored count, the default is "5", the entry at index 4.
                if (string.IsNullOrEmpty(radiiCount.Value))
                {
                    radiiCount.Value = values[4];
                    radiiCount.SetDefaultValue(values[4]);
                    radiiCount.Summary = values[4];
                }
                else
                {
                    radiiCount.Summary = radiiCount.Value;
                }

                var magnitude = (ListPreference)FindPreference("quakes_magnitude");
                magnitude.OnPreferenceChangeListener = new PreferenceChangedListener();

                // Entries read "1 " through "8 " followed by the current language's and_more text,
                // and serve as both display text and stored value.
                values = new string[8];
                for (int i = 1; i <= 8; i++)
                {
                    values[i - 1] = i.ToString() + " " + MyApplication.AppContext.GetString(Resource.String.and_more);
                }
                magnitude.SetEntries(values);
                magnitude.SetEntryValues(values);

                // Only null triggers the default here, unlike the ring count check. The default is
                // index 1, which is "2 " plus the localized suffix.
                if (magnitude.Value == null)
                {
                    magnitude.Value = values[1];
                    magnitude.SetDefaultValue(values[1]);
                    magnitude.Summary = values[1];
                }
                else
                {
                    // A value saved under another language keeps that language's suffix. The
                    // English and Russian suffixes are swapped for the current one, so "3 and
                    // more" becomes "3 " plus the current and_more text, and the value is written
                    // back to match the new entry list.
                    string summary = magnitude.Value;
                    if (summary.Contains("and more"))
                        summary = summary.Replace("and more", MyApplication.AppContext.GetString(Resource.String.and_more));
                    if (summary.Contains("и больше"))
                        summary = summary.Replace("и больше", MyApplication.AppContext.GetString(Resource.String.and_more));
                    magnitude.Summary = summary;
                    magnitude.Value = summary;  //update summary in prefs file
                }

                var ringsRadiusPreference = (ListPreference)FindPreference("rings_min_radius");
                int radius = 0;
                double radiusInKm = 0;
                double distanceInCurrenyMeasurementUnits = 0;

                // The number is the text before the first space of
                // MapFragment.RingsDistanceRadius, so "10 mi" gives 10. A parse failure leaves
                // radius at 0.
                if (ringsRadiusPreference.Value != null)
                {
                    try
                    {
                        var idx = MapFragment.RingsDistanceRadius.Trim().IndexOf(" ");
                        if (idx > 0)
                            radius = Convert.ToInt32(MapFragment.RingsDistanceRadius.Remove(idx), CultureInfo.InvariantCulture);
                        else
                            radius = Convert.ToInt32(MapFragment.RingsDistanceRadius, CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        
                    }
                    // The unit is read from the stored text. "nmi" is tested before "mi" because
                    // "nmi" also contains "mi". Any other text leaves the parsed number unchanged
                    // as kilometres; for example, stored "10 mi" with radius 10 converts 10 miles.
                    if (ringsRadiusPreference.Value.Contains("nmi"))
                        radiusInKm = DistanceHelper.DistanceInKmFromCurrentMeasurementUnits(true, radius);
                    else if (ringsRadiusPreference.Value.Contains("mi"))
                        radiusInKm = DistanceHelper.DistanceInKmFromCurrentMeasurementUnits(false, radius);
                    else
                        radiusInKm = radius;

                    // The kilometre radius is converted for useNauticalmiles through the ref
                    // parameter, then rounded and joined with the matching unit text. Because
                    // summary and value share this "number unit" form, the next run can read it
                    // back.
                    DistanceHelper.CurrentMeasurementUnit(useNauticalmiles, radiusInKm, ref distanceInCurrenyMeasurementUnits);
                    var strMeasure = MeasurementHelper.GetCurrentMeasurementUnitAsText(useNauticalmiles);

                    ringsRadiusPreference.Summary = ((int)Math.Round(distanceInCurrenyMeasurementUnits)) + " " + strMeasure;
                    ringsRadiusPreference.Value = ((int)Math.Round(distanceInCurrenyMeasurementUnits)) + " " + strMeasure;
                }
                else
                {
                    // With no stored radius, 10 is passed where the other branch passes the
                    // kilometre radius. The result is truncated here rather than rounded.
                    DistanceHelper.CurrentMeasurementUnit(useNauticalmiles, 10, ref distanceInCurrenyMeasurementUnits);
                    var strMeasure = MeasurementHelper.GetCurrentMeasurementUnitAsText(useNauticalmiles);

                    ringsRadiusPreference.Summary = ((int)distanceInCurrenyMeasurementUnits) + " " + strMeasure;
                    ringsRadiusPreference.Value = ((int)distanceInCurrenyMeasurementUnits) + " " + strMeasure;
                }
                

                UpdatePurchaseButton();
            }

            void UpdatePurchaseButton()
            {
                // The entry is missing after an earlier call removed it, since SetContent runs
                // again on each checkbox change.
                var buyPro = (Preference)FindPreference("btn_buy");
                if (buyPro == null)
                    return;

                if (SettingsActivity.IsProFeaturesPurchased())
                {
                    PreferenceScreen.RemovePreference(buyPro);
                }
                else
                {
                    var text = InAppBillingHelper.GetProductLocalizedPrice(SettingsActivity.InAppPurchaseProFeaturesProductId);
                    // The price is appended through the button_use format only when the store
                    // returned one; otherwise the title is just buy_volcanoes_plus.
                    if (!string.IsNullOrEmpty(text))
                        text = " " + string.Format(Resources.GetString(Resource.String.button_use), text);
                    buyPro.Title = Resources.GetString(Resource.String.buy_volcanoes_plus) + text;
                    // Detached before attaching so repeated SetContent calls leave a single click
                    // handler.
                    buyPro.PreferenceClick -= PurchaseButtonClicked;
                    buyPro.PreferenceClick += PurchaseButtonClicked;
                }
            }

            /// <summary>
            /// The analytics event is logged only after the purchase task finishes.
            /// </summary>
            async void PurchaseButtonClicked(object sender, EventArgs e)
            {
                await InAppBillingHelper.BuyProductAsync(SettingsActivity.InAppPurchaseProFeaturesProductId, this.Activity);
                FlurryAgent.LogEvent("Pressed Purchase Pro Features button");
            }

            private void NauticalPreference_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
            {
                SetContent((bool)e.NewValue);
            }
            private void RingsRadiusPreference_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
            {
                var intent = new Intent(Context, typeof(PreferenceValuesWithCustomAtivity));
                PreferenceValuesWithCustomAtivity.CurrentType = PreferenceValuesWithCustomAtivity.PresetType.LocationAlertLevel;
                PreferenceValuesWithCustomAtivity.CurrentTitle = MyApplication.AppContext.GetString(Resource.String.location_alert_level);
                StartActivity(intent);
            }

            /// <summary>
            /// Mirrors each newly chosen value into the summary; returning true lets the preference
            /// save it.
            /// </summary>
            public class PreferenceChangedListener : Java.Lang.Object, Preference.IOnPreferenceChangeListener
            {
                public bool OnPreferenceChange(Preference preference, Java.Lang.Object newValue)
                {
                    preference.Summary = newValue.ToString();
                    return true;
                }
            }
        }
    }
}
