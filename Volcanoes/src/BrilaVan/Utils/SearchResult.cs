/*
 * One named point found by a search, with its latitude and longitude.
 */
namespace BrilaVan.Utils
{
    public class SearchResult
    {
        public double Longitude { get; set; }

        public double Latitude { get; set; }

        public string Name { get; set; }
    }
}
