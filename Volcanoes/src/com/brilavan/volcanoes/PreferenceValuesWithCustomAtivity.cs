/*
 * Screen for choosing one kind of location preset. It takes its title, preset kind and item from
 * static properties that callers must set before starting it. OnCreate picks the content by
 * CurrentType, and OnPause hands location changes to LocationHelper for saving.
 */
using AndroidX.Fragment.App;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;

using Volcanoes;
using Volcanoes.DataContracts;
using Volcanoes.Shared.Android.Helpers;

namespace com.brilavan.volcanoes
{
    [Activity(Label = "PreferenceValuesWithCustom", ParentActivity = typeof(ProFeaturesAtivity), LaunchMode = LaunchMode.SingleTop, WindowSoftInputMode = SoftInput.StateHidden)]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "com.brilavan.volcanoes.HomeView")]
    public class PreferenceValuesWithCustomAtivity : BaseActivity
    {
        public static PreferenceValuesWithCustomAtivity Instance = null;

        protected override int LayoutResource
        {
            get { return Resource.Layout.fragment_placeholder; }
        }
        public enum PresetType { None, LocationSound, LocationAlertLevel, LocationDistance };
        /// <summary>
        /// Static state is read in OnCreate, so it must be set before the activity starts.
        /// </summary>
        public static PresetType CurrentType { get; set; }
        public static Location Item { get; set; }
        public static string CurrentTitle { get; set; }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Title = CurrentTitle;

            SetContent();

            Instance = this;
        }

        private void SetContent()
        {
            // None, or any other value, adds no content.
            switch (CurrentType)
            {
                case PresetType.LocationAlertLevel:
                    SetLocationAlertLevels();
                    break;
                case PresetType.LocationSound:
                    SetLocationSounds();
                    break;
                case PresetType.LocationDistance:
                    SetLocationDistances();
                    break;
            }
        }

        protected override void OnPause()
        {
            // Runs on every pause, so changes are handed over each time the activity leaves the
            // foreground.
            LocationHelper.SetChanges();
            LocationHelper.SaveLocationsToSettings();
            base.OnPause();
        }

        private void SetLocationAlertLevels()
        {
        }

        private void SetLocationSounds()
        {
        }

        private void SetLocationDistances()
        {
        }
    }
}
