/*
 * Shows the main map. Once the map is ready, it centres on a pending volcano or on the user's
 * position and draws boundary lines, distance rings around the user, airports, ash-advisory
 * polygons, volcano markers and quake markers. Volcano markers are rebuilt for the visible area
 * each time the camera goes idle over a new area. Volcano and airport markers are mapped by marker
 * Id, so tapping an info window opens that item's details screen. Returning to the screen redraws
 * the rings and quakes from the stored preferences.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Views;
using Android.Widget;
using BrilaVan.Utils;
using com.brilavan.utils;
using Volcanoes;

namespace com.brilavan.volcanoes
{
    /// <summary>
    /// GetMapAsync reports back through OnMapReady, which does all the drawing; until then map is
    /// null and OnResume skips its redraw.
    /// </summary>
    public class MapFragment : AndroidX.Fragment.App.Fragment, IOnMapReadyCallback
    {
        /// <summary>
        /// ARGB values with full alpha; unchecked lets a constant above int.MaxValue become a
        /// negative int.
        /// </summary>
        const int BoundariesColor = unchecked((int)0xFFFF6600);
        const int RingsColor = unchecked((int)0xFF3F51B5);

        // The legend's ash colours: the observed area as its "unknown" row (e34c26), then 6 h (lgred),
        // 12 h (e34c26) and 18 h (dkred2).
        static readonly int[] AshColors = { 0xE34C26, 0xFF8080, 0xE34C26, 0x8B0000 };

        /// <summary>
        /// Indexed by magnitude band minus one; DrawQuakes clamps the band to 1..8, so the index
        /// stays 0..7.
        /// </summary>
        static readonly int[] QuakeIcons =
        {
            Resource.Drawable.mag1blank, Resource.Drawable.mag2blank, Resource.Drawable.mag3blank, Resource.Drawable.mag4blank,
            Resource.Drawable.mag5blank, Resource.Drawable.mag6blank, Resource.Drawable.mag7blank, Resource.Drawable.mag8blank
        };

        MapView mapView;
        LinearLayout adView;
        GoogleMap map;
        /// <summary>
        /// Bounds of the area whose volcano markers are drawn, compared exactly on each idle
        /// camera.
        /// </summary>
        double shownSouth, shownNorth, shownWest, shownEast;
        readonly List<Marker> volcanoMarkers = new List<Marker>();
        readonly List<Marker> quakeMarkers = new List<Marker>();
        readonly List<Circle> rings = new List<Circle>();
        /// <summary>
        /// Marker Id to the item it shows; MapOnInfoWindowClick looks in both maps to choose a
        /// details screen. volcanoes is rebuilt along with the markers, while airports is filled
        /// once.
        /// </summary>
        readonly Dictionary<string, Volcano> volcanoes = new Dictionary<string, Volcano>();
        readonly Dictionary<string, Airport> airports = new Dictionary<string, Airport>();

        public MapFragment()
        {
            Instance = this;
        }

        // The map fragment created last, which is the one shown.
        public static MapFragment Instance { get; private set; }

        // Taken and cleared by the next map that gets ready, which centres on it and opens its info window.
        public static Volcano LocationToSelect { get; set; }

        public static bool ShowWebcams { get; } = true;

        public static bool UseNauticalMiles
        {
            // Read on each access, so a changed preference applies at the next draw.
            get { return MyApplication.AppContext.GetPrefs().GetBoolean("nautical_miles", false); }
        }

        // The stored ring radius with its unit, e.g. "10 mi"; with none stored, 10 km in the current unit.
        public static string RingsDistanceRadius
        {
            get
            {
                var value = MyApplication.AppContext.GetPrefs().GetString("rings_min_radius", null);
                if (!string.IsNullOrEmpty(value))
                    return value;

                double converted = 0;
                // Example: without nautical miles in a non-metric region, 10 / 1.609344 = 6.21,
                // which the int cast truncates to 6; with nautical miles, 10 / 1.852 = 5.4 becomes
                // 5.
                DistanceHelper.CurrentMeasurementUnit(UseNauticalMiles, 10, ref converted);
                return (int)converted + " " + MeasurementHelper.GetCurrentMeasurementUnitAsText(UseNauticalMiles);
            }
        }

        // Called before the new map exists, so the volcano goes the same way as LocationToSelect.
        public void Locate(Volcano volcano)
        {
            LocationToSelect = volcano;
        }

        public void HideAds()
        {
            // adView is null until OnCreateView has run.
            if (adView != null)
                adView.Visibility = ViewStates.Gone;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            //Gui
            HasOptionsMenu = true;
            Activity.Title = Resources.GetString(Resource.String.home_title);
            var view = inflater.Inflate(Resource.Layout.MapLayout, null);

            // Asked before the map is ready, so a first start requests the location permission first.
            var position = com.brilavan.utils.LocationHelper.GetCurrentLocation();
            // The chained assignment stores the same fix in both classes' statics.
            Volcano.CurrentLatitude = com.brilavan.utils.LocationHelper.CurrentLatitude = position.Latitude;
            Volcano.CurrentLongitude = com.brilavan.utils.LocationHelper.CurrentLongitude = position.Longitude;

            mapView = view.FindViewById<MapView>(Resource.Id.map);
            // The MapView gets the fragment's lifecycle calls forwarded here and in OnResume,
            // OnPause and OnDestroy, as a Maps SDK MapView requires.
            mapView.OnCreate(savedInstanceState);
            mapView.GetMapAsync(this);

            adView = view.FindViewById<LinearLayout>(Resource.Id.adView);
            // Ads start only when the ad-free item has not been bought; HideAds can hide the view
            // later.
            if (!SettingsActivity.IsAdFreeItemPurchased())
            {
                AdMobHelper.StartAdMob(adView, Activity);
            }

            return view;
        }

        /// <summary>
        /// async void: OnResume returns at the first await, so the quake redraw finishes after the
        /// fragment has resumed.
        /// </summary>
        public override async void OnResume()
        {
            base.OnResume();
            mapView.OnResume();

            // Pro Features may have changed the rings and quakes since the map drew them.
            if (map != null)
            {
                // Uses the position stored earlier in Volcano, not a new location fix.
                DrawRings(new LatLng(Volcano.CurrentLatitude, Volcano.CurrentLongitude));
                await DrawQuakes();
            }
        }

        public override void OnPause()
        {
            // The MapView is paused before the base call, the reverse of OnResume's order.
            mapView.OnPause();
            base.OnPause();
        }

        public override void OnDestroy()
        {
            // The null check covers a fragment destroyed before OnCreateView set mapView.
            mapView?.OnDestroy();
            base.OnDestroy();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.MapMenu, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_legend)
            {
                MapLegendFragment.NewInstance(null).Show(Activity.SupportFragmentManager, "legend");
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Everything after the first await runs only when DrawAshAdvisories completes, and
        /// CameraIdle is subscribed only then, so camera moves before that do not rebuild volcano
        /// markers.
        /// </summary>
        public async void OnMapReady(GoogleMap googleMap)
        {
            map = googleMap;
            map.InfoWindowClick += MapOnInfoWindowClick;

            // The user's position is the reference of every distance the app shows.
            var position = com.brilavan.utils.LocationHelper.GetCurrentLocation();
            Volcano.CurrentLatitude = com.brilavan.utils.LocationHelper.CurrentLatitude = position.Latitude;
            Volcano.CurrentLongitude = com.brilavan.utils.LocationHelper.CurrentLongitude = position.Longitude;

            // Reading then clearing means a later ready map does not select the same volcano
            // again.
            var toSelect = LocationToSelect;
            LocationToSelect = null;
            if (toSelect != null)
                map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(new LatLng(toSelect.Latitude, toSelect.Longitude), 8));
            else
                map.MoveCamera(CameraUpdateFactory.NewLatLngZoom(position, 5));

            // Boundaries and airports are drawn only here; OnResume redraws just the rings and
            // quakes.
            DrawBoundaries();
            DrawRings(position);
            DrawAirports();

            // The advisories come first, so the volcano icons can show their aviation colour.
            await DrawAshAdvisories();
            ShowVolcanoesInView();
            // Runs after the visible area's markers exist, so Select can reuse a drawn marker
            // instead of adding one.
            Select(toSelect);
            map.CameraIdle += (sender, e) => ShowVolcanoesInView();

            await DrawQuakes();
        }

        void ShowVolcanoesInView()
        {
            var bounds = map.Projection.VisibleRegion.LatLngBounds;
            double south = bounds.Southwest.Latitude, north = bounds.Northeast.Latitude, west = bounds.Southwest.Longitude, east = bounds.Northeast.Longitude;
            // An idle camera over the same area keeps the markers and any open info window.
            if (south == shownSouth && north == shownNorth && west == shownWest && east == shownEast)
                return;
            shownSouth = south;
            shownNorth = north;
            shownWest = west;
            shownEast = east;

            // Every volcano marker and its Id entry are dropped before the area's volcanoes are
            // added again.
            foreach (var marker in volcanoMarkers)
                marker.Remove();
            volcanoMarkers.Clear();
            volcanoes.Clear();

            foreach (var volcano in AllVolcanoesRepository.GetAllVolcanoes(south, north, west, east))
                AddVolcanoMarker(volcano);
        }

        Marker AddVolcanoMarker(Volcano volcano)
        {
            // The description makes Status tell whether the volcano is active.
            volcano.Description = ActiveVolcanoesRepository.GetDescriptionIfActive(volcano);
            // Looked up again each time a marker is built, so each area rebuild picks up the
            // current advisory.
            volcano.LatestVaacRecord = VaacRepository.GetVaacRecordItem(volcano.Latitude, volcano.Longitude);

            // An exact text match on Status; any other value gets the inactive icon, and an
            // advisory found below replaces either icon with its colour code's image.
            int icon = volcano.Status == "Active This Week" ? Resource.Drawable.activo : Resource.Drawable.inactivo;
            if (volcano.LatestVaacRecord != null)
                icon = VaacAdapter.GetImage(volcano.LatestVaacRecord.AviationColorCode);

            var marker = map.AddMarker(new MarkerOptions().SetPosition(new LatLng(volcano.Latitude, volcano.Longitude))
                .SetTitle(volcano.Name).SetSnippet(volcano.Status).SetIcon(BitmapDescriptorFactory.FromResource(icon)));
            volcanoes[marker.Id] = volcano;
            volcanoMarkers.Add(marker);
            return marker;
        }

        // Opens the info window of the volcano's marker; a searched place, or a volcano not drawn, gets a marker of its own.
        void Select(Volcano volcano)
        {
            if (volcano == null)
                return;

            Marker marker = null;
            if (volcano.ActivityType == "Location")
            {
                // This place marker goes into neither marker list, so area rebuilds do not remove
                // it and tapping its info window opens no screen.
                marker = map.AddMarker(new MarkerOptions().SetPosition(new LatLng(volcano.Latitude, volcano.Longitude))
                    .SetTitle(volcano.Name).SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.icon_listred)));
            }
            else
            {
                // Volcanoes from the active list have no Id and coordinates close to the database's.
                var shown = volcanoes.FirstOrDefault(p => volcano.Id != 0 && p.Value.Id == volcano.Id
                    || Math.Abs(p.Value.Latitude - volcano.Latitude) < 0.05 && Math.Abs(p.Value.Longitude - volcano.Longitude) < 0.05);
                // Because && binds tighter than ||, a drawn volcano matches on a non-zero Id, or
                // on both coordinates within 0.05 degrees; e.g. (19.42, -155.29) matches a marker
                // at (19.40, -155.28). With no match, FirstOrDefault yields a pair with a null
                // Key, so a new marker is added and recorded like the others.
                marker = shown.Key != null ? volcanoMarkers.First(m => m.Id == shown.Key) : AddVolcanoMarker(volcano);
            }
            marker.ShowInfoWindow();
        }

        void DrawBoundaries()
        {
            foreach (var layer in BoundariesRepository.GetPolyLinesFromDatabase())
            {
                foreach (var line in layer.Lines)
                {
                    // Each line becomes its own polyline; X is the longitude and Y the latitude,
                    // so LatLng takes Y first.
                    var options = new PolylineOptions().InvokeColor(BoundariesColor).InvokeWidth(2);
                    foreach (var point in line.Points)
                        options.Add(new LatLng(point.Y, point.X));
                    map.AddPolyline(options);
                }
            }
        }

        void DrawRings(LatLng center)
        {
            foreach (var ring in rings)
                ring.Remove();
            rings.Clear();

            // Defaults to 5 rings when the value is unset or does not start with digits.
            int count = LeadingNumber(MyApplication.AppContext.GetPrefs().GetString("rings_count", null), 5);

            // "nmi" is tested before "mi", which it contains; a value with neither is in kilometres.
            var radius = RingsDistanceRadius;
            // The number before the unit is read first, or 10 if there is none. "nmi" always uses
            // 1.852, while "mi" passes false, so its factor follows the region: 1.609344 when
            // imperial, 1 when metric. Example, imperial region, "6 mi": 6 × 1.609344 = 9.66 km.
            double km = LeadingNumber(radius, 10);
            if (radius.Contains("nmi"))
                km = DistanceHelper.DistanceInKmFromCurrentMeasurementUnits(true, km);
            else if (radius.Contains("mi"))
                km = DistanceHelper.DistanceInKmFromCurrentMeasurementUnits(false, km);

            for (int i = 1; i <= count; i++)
                rings.Add(map.AddCircle(new CircleOptions().InvokeCenter(center).InvokeRadius(i * km * 1000).InvokeStrokeColor(RingsColor)));
        }

        void DrawAirports()
        {
            // Airports are queried once for the area visible at this call and are not refreshed
            // when the camera moves.
            var bounds = map.Projection.VisibleRegion.LatLngBounds;
            foreach (var airport in AirportsRepository.GetAirports(bounds.Southwest.Latitude, bounds.Northeast.Latitude, bounds.Southwest.Longitude, bounds.Northeast.Longitude))
            {
                var marker = map.AddMarker(new MarkerOptions().SetPosition(new LatLng(airport.Latitude, airport.Longitude))
                    .SetTitle(airport.Name).SetSnippet(airport.ICAO + " / " + airport.IATA)
                    .SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.airport)));
                // Keyed by marker Id, so an info-window tap can find the airport.
                airports[marker.Id] = airport;
            }
        }

        async Task DrawAshAdvisories()
        {
            foreach (var record in await VaacRepository.GetLocations())
            {
                // Index i also picks AshColors[i], so this order must match the legend's colour
                // order.
                var areas = new[] { record.ObsVaCldArea, record.ObsVaCld6HrsArea, record.ObsVaCld12HrsArea, record.ObsVaCld18HrsArea };
                for (int i = 0; i < areas.Length; i++)
                {
                    var area = areas[i];
                    if (area == null || area.Points.Count < 3)
                        continue;
                    // The fill ORs in alpha 0x55 (85 of 255, about a third opaque) and the stroke
                    // alpha 0xFF, both over the row's RGB colour.
                    var options = new PolygonOptions().InvokeFillColor(0x55000000 | AshColors[i]).InvokeStrokeColor(unchecked((int)0xFF000000) | AshColors[i]);
                    foreach (var point in area.Points)
                        options.Add(new LatLng(point.Latitude, point.Longitude));
                    map.AddPolygon(options);
                }
            }
        }

        async Task DrawQuakes()
        {
            int magnitude = LeadingNumber(MyApplication.AppContext.GetPrefs().GetString("quakes_magnitude", null), 4);
            var locations = global::Volcanoes.Shared.Android.Helpers.LocationHelper.Locations;
            // The repository blocks until the feed answers, so it runs off the UI thread.
            var quakes = await Task.Run(() => QuakesRepository.GetQuakesList(locations, magnitude));

            // Old markers are removed only after the new list arrives, so the map keeps showing
            // quakes while the feed is fetched.
            foreach (var marker in quakeMarkers)
                marker.Remove();
            quakeMarkers.Clear();
            foreach (var quake in quakes)
            {
                // Example: 4.7 floors to 4 and uses QuakeIcons[3]; 0.3 clamps up to band 1 and 9.2
                // down to 8.
                int band = Math.Max(1, Math.Min(8, (int)Math.Floor(quake.Magnitude)));
                quakeMarkers.Add(map.AddMarker(new MarkerOptions().SetPosition(new LatLng(quake.Latitude, quake.Longitude)).SetTitle(quake.Name)
                    .SetSnippet(MyApplication.AppContext.GetString(Resource.String.Magnitude) + " " + quake.Magnitude + ", " + quake.TimeUtc)
                    .SetIcon(BitmapDescriptorFactory.FromResource(QuakeIcons[band - 1]))));
            }
        }

        void MapOnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            Volcano volcano;
            Airport airport;
            // A marker in neither map, such as a quake or a searched place, opens nothing.
            if (volcanoes.TryGetValue(e.Marker.Id, out volcano))
            {
                // The volcano reaches the details screen through a static field set before
                // StartActivity.
                DetailsActivity.SelectedVolcano = volcano;
                StartActivity(new Intent(Activity, typeof(DetailsActivity)));
            }
            else if (airports.TryGetValue(e.Marker.Id, out airport))
            {
                AirportDetailActivity.SelectedAirport = airport;
                StartActivity(new Intent(Activity, typeof(AirportDetailActivity)));
            }
        }

        // The whole number a preference value starts with ("4 and more" gives 4), or the default.
        static int LeadingNumber(string text, int defaultValue)
        {
            // Leading whitespace is skipped and only digits at the start count, so "abc 5" gives
            // the default; a digit run beyond int.MaxValue makes int.Parse throw.
            var match = Regex.Match(text ?? string.Empty, @"^\s*(\d+)");
            return match.Success ? int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : defaultValue;
        }
    }
}
