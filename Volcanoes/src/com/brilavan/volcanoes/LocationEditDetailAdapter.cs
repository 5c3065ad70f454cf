/*
 * Lists the preset choices for one setting of a saved location: alert level, alert sound or alert
 * distance, chosen by PresetType. GetView shows each row with localized text and a check mark when
 * the row matches CurrentLocation. A tap flashes the row, writes the chosen value into
 * CurrentLocation, previews a sound or vibration for sound choices, persists all locations and
 * redraws the list so the check moves. CurrentLocation must be assigned before the list is shown
 * or tapped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Media;
using Android.Widget;
using Android.Content;
using com.brilavan.utils;
using Volcanoes.DataContracts;
using Volcanoes.Shared.Android;
using MyApplication = com.brilavan.utils.MyApplication;
using com.brilavan.volcanoes.Helpers;
using Android.Views.InputMethods;

namespace com.brilavan.volcanoes
{
    public class LocationEditDetailAdapter : BaseAdapter
    {
        protected readonly Activity context;
        /// <summary>
        /// Each element must match type: a boxed AlertLevel, a string sound name or an int
        /// distance. The casts in the fill methods throw otherwise.
        /// </summary>
        protected List<object> items;
        /// <summary>
        /// Edited in place by CheckedChanged and read by every row to place the check mark.
        /// </summary>
        public Volcanoes.DataContracts.Location CurrentLocation;
        LocationValuesWithCustomAtivity.PresetType type;
        /// <summary>
        /// Raised only when a preset distance is picked, after CurrentLocation.Distance has been
        /// set.
        /// </summary>
        public event Action EnumValueSelected;
        /// <summary>
        /// Static, so it is shared across adapters; picking a preset distance clears it.
        /// </summary>
        public static bool IsCustomValue = false;

        public LocationEditDetailAdapter(Activity c, List<object> _items, LocationValuesWithCustomAtivity.PresetType _type)
        {
            context = c;
            items = _items;
            type = _type;
        }

        public override int Count
        {
            get
            {
                return items.Count;
            }
        }

        /// <summary>
        /// Rows are identified by the position stored in their Tag, not by GetItem or GetItemId.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        /// <summary>
        /// Recycled rows are refilled completely: each fill method sets both the text and the check
        /// visibility, so nothing stale carries over.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;

            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.location_edit_detail_row, parent, false);
            }

            switch (type)
            {
                case LocationValuesWithCustomAtivity.PresetType.LocationAlertLevel:
                    SetLocationAlertContent(view, position);
                    break;
                case LocationValuesWithCustomAtivity.PresetType.LocationSound:
                    SetLocationSoundContent(view, position);
                    break;
                case LocationValuesWithCustomAtivity.PresetType.LocationDistance:
                    SetLocationDistanceContent(view, position);
                    break;
            }

            LinearLayout rowLayout = view.FindViewById<LinearLayout>(Resource.Id.rowLayout);
            // Removing the handler before adding it keeps a recycled row at one subscription.
            // Without this, one tap would run CheckedChanged once for every time the row had been
            // reused.
            rowLayout.Click -= RowLayout_Click;
            rowLayout.Click += RowLayout_Click;
            rowLayout.Tag = position;

            return view;
        }

        /// <summary>
        /// CheckedChanged and NotifyDataSetChanged run before the 100 ms delay, so the value and
        /// the check update at once; only the gray flash waits for the delay.
        /// </summary>
        async void RowLayout_Click(object sender, EventArgs e)
        {
            LinearLayout layout = sender as LinearLayout;
            int position = (int)layout.Tag;
            layout.SetBackgroundColor(Android.Graphics.Color.LightGray);
            CheckedChanged(position);
            NotifyDataSetChanged();
            await System.Threading.Tasks.Task.Delay(100);

            layout.SetBackgroundColor(Android.Graphics.Color.White);
        }

        private void SetLocationAlertContent(View view, int pos)
        {
            TextView text = view.FindViewById<TextView>(Resource.Id.nameTextView);
            AlertLevel level = (AlertLevel)items[pos];

            // The helper gives English text, and each known phrase is then swapped for its
            // localized string by substring replacement.
            text.Text = Volcanoes.Shared.iOS.AlertLevelHelper.AlertLevelText(level);
            text.Text = text.Text.Replace("Red only", MyApplication.AppContext.GetString(Resource.String.alertLevelRedOnly));
            text.Text = text.Text.Replace("Orange and above", MyApplication.AppContext.GetString(Resource.String.alertLevelOrangeAndAbove));
            text.Text = text.Text.Replace("Yellow and above", MyApplication.AppContext.GetString(Resource.String.alertLevelYellowAndAbove));
            text.Text = text.Text.Replace("All Alerts", MyApplication.AppContext.GetString(Resource.String.alertLevelAllAlerts));
            text.Text = text.Text.Replace("No Alerts", MyApplication.AppContext.GetString(Resource.String.alertLevelNoAlerts));

            ImageView checkedImage = view.FindViewById<ImageView>(Resource.Id.ckechedImage);

            // Compares the enum value of this row with the location's stored alert level.
            if (CurrentLocation.AlertLevel == level)
            {
                checkedImage.Visibility = ViewStates.Visible;
                checkedImage.SetImageDrawable(MainHelper.GetDrawable(Resource.Drawable.CheckGreen));
            }
            else
            {
                checkedImage.Visibility = ViewStates.Gone;
            }
        }

        private void SetLocationSoundContent(View view, int pos)
        {
            TextView text = view.FindViewById<TextView>(Resource.Id.nameTextView);
            // The raw English name is kept in sound, because the check below maps it to a file
            // name; the localized display text would not match.
            string sound = (string)items[pos];
            text.Text = sound;
            text.Text = text.Text.Replace("None", MyApplication.AppContext.GetString(Resource.String.None));
            text.Text = text.Text.Replace("Vibration", MyApplication.AppContext.GetString(Resource.String.vibration));
            text.Text = text.Text.Replace("Tri-tone", MyApplication.AppContext.GetString(Resource.String.triTone));
            text.Text = text.Text.Replace("Siren", MyApplication.AppContext.GetString(Resource.String.siren));
            text.Text = text.Text.Replace("Alert", MyApplication.AppContext.GetString(Resource.String.alert));
            text.Text = text.Text.Replace("Beep", MyApplication.AppContext.GetString(Resource.String.beep));
            text.Text = text.Text.Replace("Emergency", MyApplication.AppContext.GetString(Resource.String.emergency));
            ImageView checkedImage = view.FindViewById<ImageView>(Resource.Id.ckechedImage);

            // The location stores a sound file name, so this row's name is converted to its file
            // before the comparison.
            if (CurrentLocation.Sound == AlertSoundHelper.AlertSoundFile(sound))
            {
                checkedImage.Visibility = ViewStates.Visible;
                checkedImage.SetImageDrawable(MainHelper.GetDrawable(Resource.Drawable.CheckGreen));
            }
            else
            {
                checkedImage.Visibility = ViewStates.Gone;
            }
        }

        private void SetLocationDistanceContent(View view, int pos)
        {
            TextView text = view.FindViewById<TextView>(Resource.Id.nameTextView);
            bool useNauticalMiles = MapFragment.UseNauticalMiles;
            int distance = (int)items[pos];

            // The localized "within" text is passed as a suffix for the helper to include in the
            // distance text.
            text.Text = BrilaVan.Utils.DistanceHelper.DistanceText(distance, useNauticalMiles, " " + MyApplication.AppContext.GetString(Resource.String.within));
            // "nmi" contains "mi", so miles are only replaced when the text is not in nautical
            // miles, whose localized string may contain "mi" too.
            text.Text = text.Text.Replace("km", MyApplication.AppContext.GetString(Resource.String.kilometers));
            text.Text = text.Text.Replace("nmi", MyApplication.AppContext.GetString(Resource.String.nauticalMiles));
            if (!useNauticalMiles)
                text.Text = text.Text.Replace("mi", MyApplication.AppContext.GetString(Resource.String.miles));
            text.Text = text.Text.Replace("All Distances", MyApplication.AppContext.GetString(Resource.String.LocationDistance));


            ImageView checkedImage = view.FindViewById<ImageView>(Resource.Id.ckechedImage);

            // The row's integer distance must equal the stored one exactly to be checked.
            if (CurrentLocation.Distance == distance)
            {
                checkedImage.Visibility = ViewStates.Visible;
                checkedImage.SetImageDrawable(MainHelper.GetDrawable(Resource.Drawable.CheckGreen));
            }
            else
            {
                checkedImage.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// The new value is looked up by pos in the helpers' own lists, not taken from items[pos].
        /// Items must therefore be in the same order as AlertLevelByIndex, AlertSoundFile(int) and
        /// DistanceHelper.Distances.
        /// </summary>
        private void CheckedChanged(int pos)
        {
            switch (type)
            {
                case LocationValuesWithCustomAtivity.PresetType.LocationAlertLevel:
                    CurrentLocation.AlertLevel = Volcanoes.Shared.iOS.AlertLevelHelper.AlertLevelByIndex(pos);
                    break;
                case LocationValuesWithCustomAtivity.PresetType.LocationSound:
                    CurrentLocation.Sound = AlertSoundHelper.AlertSoundFile(pos);

                    // Choosing "None" stores the value with no preview.
                    if (AlertSoundHelper.AlertSoundByFilename(CurrentLocation.Sound) != "None")
                    {
                        if (AlertSoundHelper.AlertSoundByFilename(CurrentLocation.Sound)=="Vibration")
                        {
                            Vibrator vibration = (Vibrator)com.brilavan.utils.MyApplication.AppContext.GetSystemService(Context.VibratorService);
                            // Vibrates for 500 milliseconds as a preview of the vibration choice.
                            vibration.Vibrate(500);
                        }
                        else
                        {
                            // The siren is the fallback clip for any name the switch does not
                            // list.
                            int raw = Resource.Raw.police_siren_long;
                            switch (AlertSoundHelper.AlertSoundByFilename(CurrentLocation.Sound))
                            {
                                case "Siren":
                                    raw = Resource.Raw.police_siren_long;
                                    break;
                                case "Alert":
                                    raw = Resource.Raw.alert1;
                                    break;
                                case "Emergency":
                                    raw = Resource.Raw.alert2;
                                    break;
                                case "Beep":
                                    raw = Resource.Raw.beep;
                                    break;
                                case "Tri-tone":
                                    raw = Resource.Raw.beep1;
                                    break;
                            }
                            // A new player is created on each tap and released when its clip ends.
                            MediaPlayer mp = MediaPlayer.Create(context, raw);
                            mp.Completion += (sender, e) => mp.Release();
                            mp.Start();
                        }
                    }
                    break;
                case LocationValuesWithCustomAtivity.PresetType.LocationDistance:
                    bool useNauticalMiles = MapFragment.UseNauticalMiles;
                    // The unit flag must match the one used to build the rows, or pos selects a
                    // value from the other unit's list.
                    CurrentLocation.Distance = BrilaVan.Utils.DistanceHelper.Distances(useNauticalMiles)[pos];
                    IsCustomValue = false;
                    InputMethodManager imm = (InputMethodManager)com.brilavan.utils.MyApplication.AppContext.GetSystemService(Context.InputMethodService);
                    // Hides the soft keyboard of LocationValuesWithCustomAtivity when something
                    // there has focus; with no focused view the token is null and nothing is
                    // hidden.
                    var token = LocationValuesWithCustomAtivity.Instance.CurrentFocus?.WindowToken;
                    if (token != null)
                    {
                        imm.HideSoftInputFromWindow(token, 0);
                    }
                    EnumValueSelected?.Invoke();

                    break;
            }
            // Runs for every type: the change is flagged, then all locations are saved to
            // settings.
            Volcanoes.Shared.Android.Helpers.LocationHelper.SetChanges();
            Volcanoes.Shared.Android.Helpers.LocationHelper.SaveLocationsToSettings();
        }
    }
}
