/*
 * Shows the user's saved favorite volcanoes in a grid. Each tile shows the volcano's activity
 * status, its latest VAAC aviation colour and its distance, and a tap opens a details screen.
 * FavoritesFragment loads the favorites and attaches their VAAC records when its view is created.
 * It then gives that same list to a new FavsAdapter on every resume, so the fragment's list and
 * the adapter's rows share positions. A tapped volcano reaches DetailsActivity through that
 * activity's static SelectedVolcano property, not through intent extras.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using BrilaVan.Utils;
using Volcanoes;

namespace com.brilavan.volcanoes
{
    public class FavoritesFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Filled in OnCreateView and shared with the adapter and the click handler. Because
        /// RetainInstance is set, the list survives configuration changes along with the fragment.
        /// </summary>
        List<Volcano> locations;

        public FavoritesFragment()
        {
            RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            //Get data
            locations = UserRepository.GetFavorites();

            //Set latest VAAC data
            foreach (var volcano in locations)
            {
                // Looks up a VAAC record by the volcano's coordinates. When this record is not
                // null, the adapter uses it to choose the tile image.
                volcano.LatestVaacRecord = VaacRepository.GetVaacRecordItem(volcano.Latitude, volcano.Longitude);
            }

            Flurry.Analytics.FlurryAgent.LogEvent("Opened Favorites screen");

            //Gui
            Activity.Title = Resources.GetString(Resource.String.MenuFavorites);
            var view = inflater.Inflate(Resource.Layout.Activities, null);
            view.FindViewById<GridView>(Resource.Id.gridView).ItemClick += GridOnItemClick;
            // Ads start only when the ad-free item has not been purchased.
            if (!SettingsActivity.IsAdFreeItemPurchased())
            {
                com.brilavan.utils.AdMobHelper.StartAdMob(view.FindViewById<LinearLayout>(Resource.Id.layoutAdMob), Activity);
            }

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // The grid is found through the activity, so this needs the fragment's view to be
            // attached already. A new adapter is built on each resume from the list loaded in
            // OnCreateView.
            var grid = Activity.FindViewById<GridView>(Resource.Id.gridView);
            grid.Adapter = new FavsAdapter(Activity, locations);
        }

        void GridOnItemClick(object sender, AdapterView.ItemClickEventArgs itemClickEventArgs)
        {
            var intent = new Intent(Activity, typeof(DetailsActivity));
            // Position indexes locations directly, which works because the adapter was built from
            // this same list.
            var volcano = locations[itemClickEventArgs.Position];
            // The description is refreshed from the active-volcano repository before the
            // hand-over. DetailsActivity reads the volcano from the static property set on the
            // next line.
            volcano.Description = global::Volcanoes.ActiveVolcanoesRepository.GetDescriptionIfActive(volcano);
            DetailsActivity.SelectedVolcano = volcano;
            StartActivity(intent);
        }
    }

    /// <summary>
    /// Binds each Volcano to a VolcanoListItem row. GetItem and GetItemId return fixed values, so
    /// rows are built only by position through GetView.
    /// </summary>
    public class FavsAdapter : BaseAdapter
    {
        protected readonly Activity context;
        protected List<Volcano> _items;

        public FavsAdapter(Activity c, List<Volcano> items)
        {
            context = c;
            _items = items;
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            // A recycled row is reused as is. Every field below is overwritten, so nothing from
            // its old position remains.
            if (view == null)
            {
                //inflate the layout
                view = context.LayoutInflater.Inflate(Resource.Layout.VolcanoListItem, parent, false);
            }

            var item = _items[position];

            string activityType = context.Resources.GetString(Resource.String.VolcanoActivityUnknown);
            if (item.Status == "Active This Week")
            {
                activityType = context.Resources.GetString(Resource.String.VolcanoActivityThisWeek);
            }

            // The image is chosen in order: inactive by default, active when Status is exactly
            // "Active This Week", and then any VAAC record replaces both with its aviation colour
            // image.
            int image = Resource.Drawable.inactivo;
            if (item.Status == "Active This Week")
            {
                image = Resource.Drawable.activo;
            }

            //Set VAAC image
            if (item.LatestVaacRecord != null)
            {
                image = VaacAdapter.GetImage(item.LatestVaacRecord.AviationColorCode);
            }

            view.FindViewById<ImageView>(Resource.Id.imageView1).SetImageResource(image);
            view.FindViewById<TextView>(Resource.Id.textView1).Text = item.Name;
            view.FindViewById<TextView>(Resource.Id.textView2).Text = activityType;

            //Set distance
            var textViewDistance = view.FindViewById<TextView>(Resource.Id.textView3);
            double distance = 0;
            // The converted distance comes back through the ref parameter and stays 0 if nothing
            // is written.
            DistanceHelper.CurrentMeasurementUnit(MapFragment.UseNauticalMiles, item.GetDistance(), ref distance);
            // For example, 1234.6 shows as "1,235" (with the culture's separator) followed by two
            // spaces and the unit. Zero or a negative value shows "0 " and the unit.
            if (distance > 0)
                textViewDistance.Text = String.Format("{0:n0} ", distance) + " " + Helpers.MainHelper.GetCurrentMeasurement();
            else
                textViewDistance.Text = "0 " + Helpers.MainHelper.GetCurrentMeasurement();

            // With location services off, the distance text is cleared, replacing whatever was set
            // above.
            if (!com.brilavan.utils.LocationHelper.IsLocationEnabled())
            {
                textViewDistance.Text = string.Empty;
            }

            return view;
        }
    }
}
