/*
 * Builds request URLs for Google Maps web services: place search, forward and reverse geocoding,
 * elevation and time zone. GetUrl takes the API key from GetApiKey and the language from
 * GeoNamesHelper, then fills the template that matches the request type.
 */
using System;
using Volcanoes.Shared;

namespace BrilaVan.Utils
{
	public class GoogleMapsUrlFactory
	{
		private static bool _usePaidService = false;
		public static bool UsePaidService {
			get {
				return _usePaidService;
			}
			set {
				_usePaidService = value;
			}
		}

		/// <summary>
		/// Holds the key strings that GetApiKey hands out, one per service.
		/// </summary>
		static Keys MyKeys = new Keys {
            PlacesAPIServerKey = "YOUR_PLACES_API_KEY",
            GeocodingAPIServerKey = "YOUR_GEOCODING_API_KEY",
            ElevationAPIServerKey = "N/A",
            TimeZoneAPIServerKey = "N/A",
            iOSKey1 = "N/A"
		};


		private const string PlacesUri = "https://maps.googleapis.com/maps/api/place/textsearch/json?query={0}&types=point_of_interest&key={1}&language={2}";
		private const string GeocodingUri = "https://maps.googleapis.com/maps/api/geocode/json?address={0}&key={1}&language={2}";
		private const string ReverseGeocodingUri = "https://maps.googleapis.com/maps/api/geocode/json?latlng={0},{1}&key={2}&language={3}";
		private const string ElevationUri =  "https://maps.googleapis.com/maps/api/elevation/json?locations={0},{1}&key={2}";
        private const string TimeZoneUri = "https://maps.googleapis.com/maps/api/timezone/json?location={0},{1}&timestamp={2}&key={3}";


		/// <summary>
		/// Parameters are positional per type. Elevation, ReverseGeocoding and TimeZone take
		/// latitude and longitude in param1 and param2, and TimeZone takes a timestamp in param3.
		/// Geocoding and Places use only param1, inserted as given, so callers escape it. Any other
		/// type gives an empty string.
		/// </summary>
		public static string GetUrl (UrlType urlType, string param1, string param2 = null, string param3 = null)
		{
			var key = GetApiKey (urlType);

			// The language is read on every call, so URLs follow the current app language.
			string lang = GeoNamesHelper.GetAppLanguage ();

			switch (urlType) {
			case UrlType.Elevation:
				return string.Format (ElevationUri, param1, param2, key);
			case UrlType.Geocoding:
				return string.Format (GeocodingUri, param1, key, lang);
			case UrlType.ReverseGeocoding:
				return string.Format (ReverseGeocodingUri, param1, param2, key, lang);
			case UrlType.Places:
				return string.Format (PlacesUri, param1, key, lang);
            case UrlType.TimeZone:
                return string.Format(TimeZoneUri, param1, param2, param3, key);
			}
			return string.Empty;
		}

		public static string GetApiKey (UrlType urlType)
		{
			Keys keys = MyKeys;
			// Geocoding and ReverseGeocoding share one key, and any type not listed falls back to
			// iOSKey1.
			switch (urlType) {
			case UrlType.Elevation:
				return keys.ElevationAPIServerKey;
			case UrlType.Geocoding:
			case UrlType.ReverseGeocoding:
				return keys.GeocodingAPIServerKey;
			case UrlType.Places:
				return keys.PlacesAPIServerKey;
            case UrlType.TimeZone:
                return keys.TimeZoneAPIServerKey;
			}
			return keys.iOSKey1;
		}

	}


	#region classes

	/// <summary>
	/// Holds one key string per service and is filled once in MyKeys.
	/// </summary>
	class Keys
	{
		public string PlacesAPIServerKey { get; set; }
		public string GeocodingAPIServerKey { get; set; }
		public string ElevationAPIServerKey { get; set; }
		public string TimeZoneAPIServerKey { get; set; }
		public string iOSKey1 { get; set; }
	}
	#endregion

}
