/*
 * Looks up addresses and coordinates through the Google Maps geocoding endpoints.
 * GoogleMapsUrlFactory builds the URL and RestWebService performs the request. Reverse lookup
 * returns one address string and forward lookup returns a list of named points; both log their
 * inputs to the console.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrilaVan.Utils;
using BrilaVan.Utils.DataContracts;
using System.Globalization;

namespace BrilaVan.Utils
{
    public class GeocodingHelper
    {
        public async static Task<string> GetLocationsByCoordinate(double lat, double lng)
        {
            Console.WriteLine("GeocodingHelper.GetLocationsByCoordinate: " + lat + ", " + lng);
            // Formatting with en-US keeps a dot as the decimal separator, so 12.5 is never sent as
            // 12,5 on devices set to other locales.
            var culture = new CultureInfo("en-US");
            var url = GoogleMapsUrlFactory.GetUrl(UrlType.ReverseGeocoding, lat.ToString(culture), lng.ToString(culture));
            var result = string.Empty;
            var response = await RestWebService.GetDataAsync<GeocodingResponse.RootObject>(new Uri(url));

            if (response != null)
            {
                // Only the first result's formatted address is used; no response or no results
                // leave an empty string.
                if(response.results != null && response.results.Count > 0)
                    result = response.results[0].formatted_address;
            }
            Console.WriteLine("GeocodingHelper.GetLocationsByCoordinate returned: " + result);
            return result;
        }

        public async static Task<List<SearchResult>> GetCoordinatesByName(string name)
        {
            Console.WriteLine("GeocodingHelper.GetCoordinatesByName: " + name);
            // The name is escaped because the factory inserts it into the query string as given.
            var url = GoogleMapsUrlFactory.GetUrl(UrlType.Geocoding, Uri.EscapeDataString(name));
            var result = new List<SearchResult>();
            var response = await RestWebService.GetDataAsync<GeocodingResponse.RootObject>(new Uri(url));

            // A missing response or missing results give an empty list, never null.
            if (response != null && response.results != null)
            {
                Console.WriteLine("Found locations: " + response.results.Count);
                foreach (var item in response.results)
                {
                    result.Add(new SearchResult()
                    {
                        Name = item.formatted_address,
                        Latitude = item.geometry.location.lat,
                        Longitude = item.geometry.location.lng
                    });
                }
            }

            return result;
        }
    }
}
