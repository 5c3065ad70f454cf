/*
 * Shows the About screen: it inflates the layout, fills in the app's version name and code from
 * the package manager, and wires a button that opens the more-apps screen. It also counts finger
 * releases on an image, so that repeated taps turn on the testing unlock flag in settings.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidHUD;
using Flurry.Analytics;
using Volcanoes.Shared.Android;

namespace com.brilavan.volcanoes
{
    public class AboutFragment : AndroidX.Fragment.App.Fragment
    {
        #region Constructors

        public AboutFragment()
        {
            // Retaining the instance keeps this fragment object across configuration changes
            // instead of having it destroyed and rebuilt by the host activity.
            RetainInstance = true;
        }

        #endregion

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view;

            Activity.Title = Resources.GetString(Resource.String.about);
            HasOptionsMenu = true;


            view = inflater.Inflate(Resource.Layout.About, null);

            var packageInfo = Activity.PackageManager.GetPackageInfo(Activity.PackageName, 0);
            var version = packageInfo.VersionName;
            var versionCode = packageInfo.VersionCode;

            var textView = view.FindViewById<TextView>(Resource.Id.aboutVersion);
            // For example, if the version string reads "Version", the version name is 2.1 and the
            // version code is 42, the text becomes "Version 2.1 (42)".
            textView.Text = Resources.GetString(Resource.String.version) + @" " + version + @" (" + versionCode + @")";

            var btn = view.FindViewById<Button>(Resource.Id.btnMoreApps);
            if (btn != null)
            {
                btn.Click += delegate
                {
                    var intent = new Android.Content.Intent(Activity, typeof(MoreAppsActivity));
                    StartActivity(intent);
                    FlurryAgent.LogEvent("Invoked More Apps");
                };
            }

            var image = view.FindViewById<ImageView>(Resource.Id.imageView1);
            if (image != null)
                image.Touch += ImageViewTouched;

            return view;
        }

        /// <summary>
        /// Static, so the count is shared by every AboutFragment and persists when the screen is
        /// left and reopened, until the unlock resets it.
        /// </summary>
        private static int _tapCount;
        protected void ImageViewTouched(object sender, View.TouchEventArgs e)
        {

            // Masking strips the pointer index bits so only the action kind is compared, and
            // counting only Up events makes each tap count once rather than once per down or move
            // event.
            if ((e.Event.Action & MotionEventActions.Mask) == MotionEventActions.Up)
            {
                _tapCount++;
                // Greater than five, so the sixth release triggers the unlock and the count starts
                // over at zero.
                if (_tapCount > 5)
                {
                    FlurryAgent.LogEvent("Unlocked for testing");
                    SettingsActivity.UnlockForTesting = true;
                    _tapCount = 0;
                }
            }
        }

        /// <summary>
        /// Adds no items, so this fragment contributes no menu entries of its own.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }
    }
}
