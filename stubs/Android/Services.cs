// Stand-in for Google Play services (Maps, Ads, availability), location, network and media: the map
// keeps what the app puts on it and works out its visible bounds from the camera; ads, sounds and
// location requests are recorded or answered from the device's settings.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;

namespace Android.Gms.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        public double Latitude { get; }
        public double Longitude { get; }
        /// <summary>
        /// Prints four decimals as latitude,longitude; the Maps SDK's LatLng prints lat/lng:
        /// (latitude,longitude) instead.
        /// </summary>
        public override string ToString() => Latitude.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) + "," + Longitude.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture);
    }

    public class LatLngBounds : Java.Lang.Object
    {
        public LatLngBounds(LatLng southwest, LatLng northeast) { Southwest = southwest; Northeast = northeast; }
        public LatLng Southwest { get; }
        public LatLng Northeast { get; }
    }

    public class VisibleRegion : Java.Lang.Object
    {
        internal VisibleRegion(LatLngBounds bounds) { LatLngBounds = bounds; }
        public LatLngBounds LatLngBounds { get; }
    }

    public class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(int resId) { ResId = resId; }
        internal int ResId { get; }
        public override string ToString() => "@drawable/" + Host.Res.Name(ResId);
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromResource(int resourceId)
        {
            Android.Content.Res.Resources.Instance.GetDrawable(resourceId);
            return new BitmapDescriptor(resourceId);
        }
    }

    public class MarkerOptions : Java.Lang.Object
    {
        internal LatLng Position; internal string Title, Snippet; internal BitmapDescriptor Icon;
        public MarkerOptions SetPosition(LatLng position) { Position = position; return this; }
        public MarkerOptions SetTitle(string title) { Title = title; return this; }
        public MarkerOptions SetSnippet(string snippet) { Snippet = snippet; return this; }
        public MarkerOptions SetIcon(BitmapDescriptor icon) { Icon = icon; return this; }
    }

    public class Marker : Java.Lang.Object
    {
        internal GoogleMapShapes Map; internal BitmapDescriptor Icon;
        public string Id { get; internal set; }
        public string Title { get; internal set; }
        public string Snippet { get; internal set; }
        public LatLng Position { get; internal set; }
        public void ShowInfoWindow() => Map.InfoWindow = this;
        public void HideInfoWindow() { if (Map.InfoWindow == this) Map.InfoWindow = null; }
        public void Remove() { Map.Markers.Remove(this); HideInfoWindow(); }
        public override string ToString() => Title + " at " + Position + " " + Icon + (string.IsNullOrEmpty(Snippet) ? "" : " \"" + Snippet.Replace("\n", " ") + "\"");
    }

    public class PolylineOptions : Java.Lang.Object
    {
        /// <summary>
        /// Points, colour and width are dropped in this stub, so an added polyline carries no
        /// geometry, unlike the Maps SDK.
        /// </summary>
        public PolylineOptions Add(LatLng point) => this;
        public PolylineOptions InvokeColor(int color) => this;
        public PolylineOptions InvokeWidth(float width) => this;
    }

    public class PolygonOptions : Java.Lang.Object
    {
        internal int FillColor;
        /// <summary>
        /// Only the fill colour is kept here; points and stroke colour are dropped, as are a
        /// circle's centre and stroke colour below.
        /// </summary>
        public PolygonOptions Add(LatLng point) => this;
        public PolygonOptions InvokeFillColor(int color) { FillColor = color; return this; }
        public PolygonOptions InvokeStrokeColor(int color) => this;
    }

    public class CircleOptions : Java.Lang.Object
    {
        internal double Radius;
        public CircleOptions InvokeCenter(LatLng center) => this;
        public CircleOptions InvokeRadius(double radius) { Radius = radius; return this; }
        public CircleOptions InvokeStrokeColor(int color) => this;
    }

    public class Polyline : Java.Lang.Object { }

    public class Polygon : Java.Lang.Object
    {
        internal int FillColor;
    }

    public class Circle : Java.Lang.Object
    {
        internal GoogleMapShapes Map; internal double Radius;
        public void Remove() => Map.Circles.Remove(this);
    }

    public class CameraPosition : Java.Lang.Object
    {
        internal CameraPosition(LatLng target, float zoom) { Target = target; Zoom = zoom; }
        public LatLng Target { get; }
        public float Zoom { get; }
    }

    public class GoogleMapShapes : Java.Lang.Object
    {
        internal readonly List<Marker> Markers = new List<Marker>();
        internal readonly List<Polyline> Polylines = new List<Polyline>();
        internal readonly List<Polygon> Polygons = new List<Polygon>();
        internal readonly List<Circle> Circles = new List<Circle>();
        internal Marker InfoWindow;
    }
}

namespace Android.Gms.Maps
{
    using Android.Gms.Maps.Model;

    public interface IOnMapReadyCallback
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal LatLng Target; internal float? Zoom;
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom) => new CameraUpdate { Target = latLng, Zoom = zoom };
    }

    public class Projection : Java.Lang.Object
    {
        readonly GoogleMap map;
        internal Projection(GoogleMap map) { this.map = map; }

        /// <summary>A 360 x 640 dp screen at the camera's zoom, wrapping at the 180th meridian.</summary>
        public VisibleRegion VisibleRegion
        {
            get
            {
                var target = map.CameraPosition.Target;
                // The Maps SDK projects the real view, while this stub estimates spans: at zoom 2
                // on the equator, lonSpan is 360/256*360/4 = 126.5625 degrees and latSpan
                // 126.5625*640/360 = 225, capped to 170.
                var lonSpan = Math.Min(359.99, 360.0 / 256 * 360 / Math.Pow(2, map.CameraPosition.Zoom));
                var latSpan = Math.Min(170, lonSpan * 640 / 360 * Math.Cos(target.Latitude * Math.PI / 180));
                Func<double, double> wrap = lon => lon >= 180 ? lon - 360 : lon < -180 ? lon + 360 : lon;
                return new VisibleRegion(new LatLngBounds(
                    new LatLng(Math.Max(-85, target.Latitude - latSpan / 2), wrap(target.Longitude - lonSpan / 2)),
                    new LatLng(Math.Min(85, target.Latitude + latSpan / 2), wrap(target.Longitude + lonSpan / 2))));
            }
        }
    }

    public class GoogleMap : GoogleMapShapes
    {
        int nextId;
        public CameraPosition CameraPosition { get; private set; } = new CameraPosition(new LatLng(0, 0), 2);
        public Projection Projection => new Projection(this);

        public event EventHandler CameraIdle;
        public event EventHandler<InfoWindowClickEventArgs> InfoWindowClick;

        public class InfoWindowClickEventArgs : EventArgs
        {
            public InfoWindowClickEventArgs(Marker marker) { Marker = marker; }
            public Marker Marker { get; }
        }

        public Marker AddMarker(MarkerOptions options)
        {
            var marker = new Marker { Map = this, Id = "m" + nextId++, Title = options.Title, Snippet = options.Snippet, Position = options.Position, Icon = options.Icon };
            Markers.Add(marker);
            return marker;
        }

        public Polyline AddPolyline(PolylineOptions options) { var p = new Polyline(); Polylines.Add(p); return p; }
        public Polygon AddPolygon(PolygonOptions options) { var p = new Polygon { FillColor = options.FillColor }; Polygons.Add(p); return p; }
        public Circle AddCircle(CircleOptions options) { var c = new Circle { Map = this, Radius = options.Radius }; Circles.Add(c); return c; }

        /// <summary>Moves the camera; the map reports it idle on the next turn of the UI loop.</summary>
        public void MoveCamera(CameraUpdate update)
        {
            CameraPosition = new CameraPosition(update.Target ?? CameraPosition.Target, update.Zoom ?? CameraPosition.Zoom);
            Host.Ui.Enqueue(() => CameraIdle?.Invoke(this, EventArgs.Empty));
        }

        internal void ClickInfoWindow(Marker marker) => InfoWindowClick?.Invoke(this, new InfoWindowClickEventArgs(marker));
    }

    /// <summary>The map view from the layout; the map is handed to the callback on the next turn.</summary>
    public class MapView : Android.Widget.FrameLayout
    {
        public MapView(Context context) : base(context) { }
        public GoogleMap Map { get; private set; }
        /// <summary>
        /// These lifecycle calls do nothing here, whereas the Maps SDK's MapView relies on them
        /// being forwarded from its host.
        /// </summary>
        public void OnCreate(Android.OS.Bundle savedInstanceState) { }
        public void OnResume() { }
        public void OnPause() { }
        public void OnDestroy() { }
        public void GetMapAsync(IOnMapReadyCallback callback) => Host.Ui.Enqueue(() => callback.OnMapReady(Map ?? (Map = new GoogleMap())));
    }
}

namespace Android.Gms.Ads
{
    public class AdSize : Java.Lang.Object
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public class AdRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    /// <summary>Records the ad request; no ad service is called.</summary>
    public class AdView : Android.Views.View
    {
        public AdView(Context context) : base(context) { }
        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        public bool Loaded { get; private set; }
        public void LoadAd(AdRequest request) { Loaded = true; Host.Record("ad requested " + AdUnitId); }
        internal override string Describe() => Loaded ? "ad banner (requested)" : "ad banner";
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
        /// <summary>
        /// Always reports success here, and no error is resolvable, whereas the real check can
        /// report Play services as missing or out of date.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
        public bool IsUserResolvableError(int errorCode) => false;
    }
}

namespace Android.Locations
{
    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

    public class Criteria : Java.Lang.Object { }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Accuracy { get; set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Android.OS.Bundle extras);
    }

    /// <summary>Answers from the device's position; nothing without the location permission.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        public const string PassiveProvider = "passive";

        /// <summary>
        /// Every provider counts as enabled and gps is always the best one, whatever the criteria,
        /// unlike on a device.
        /// </summary>
        public bool IsProviderEnabled(string provider) => true;
        public string GetBestProvider(Criteria criteria, bool enabledOnly) => GpsProvider;

        public Location GetLastKnownLocation(string provider)
            => Host.LocationPermissionGranted ? new Location(provider) { Latitude = Host.Latitude, Longitude = Host.Longitude, Accuracy = 10 } : null;

        public void RequestSingleUpdate(string provider, ILocationListener listener, Android.OS.Looper looper)
        {
            if (!Host.LocationPermissionGranted) throw new Java.Lang.SecurityException("Location permission not granted");
            Host.Ui.Enqueue(() => listener.OnLocationChanged(new Location(provider) { Latitude = Host.Latitude, Longitude = Host.Longitude, Accuracy = 10 }));
        }
    }
}

namespace Android.OS
{
    public class Looper : Java.Lang.Object { }
}

namespace Java.Lang
{
    public class SecurityException : System.Exception { public SecurityException(string message) : base(message) { } }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string value;
        Uri(string value) { this.value = value; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => value;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        /// <summary>
        /// A connected network is always reported here, whereas Android's ActiveNetworkInfo is null
        /// when no network is active.
        /// </summary>
        public NetworkInfo ActiveNetworkInfo => new NetworkInfo();
    }
}

namespace Android.Media
{
    public enum AudioContentType { Sonification = 4 }
    public enum AudioUsageKind { Notification = 5 }

    public class AudioAttributes : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder SetContentType(AudioContentType contentType) => this;
            public Builder SetUsage(AudioUsageKind usage) => this;
            public AudioAttributes Build() => new AudioAttributes();
        }
    }

    /// <summary>Records the sound it would play.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        int resId;
        public static MediaPlayer Create(Context context, int resId)
        {
            if (Host.Res.TypeOf(resId) != "raw" || !Host.Res.HasFile(resId)) return null;
            return new MediaPlayer { resId = resId };
        }
        public event EventHandler Completion;
        /// <summary>The clip plays at once and has ended by the next turn of the UI thread.</summary>
        public void Start()
        {
            Host.Record("sound played @raw/" + Host.Res.Name(resId));
            Host.Ui.Enqueue(() => Completion?.Invoke(this, EventArgs.Empty));
        }
        public void Release() => Host.Record("player released @raw/" + Host.Res.Name(resId));
    }
}
