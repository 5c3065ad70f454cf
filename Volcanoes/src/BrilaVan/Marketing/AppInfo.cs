/*
 * Data holder for one listed app: its name, description, link and icon bytes.
 */
namespace BrilaVan.Marketing
{
    public class AppInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public byte[] Icon { get; set; }
    }
}
