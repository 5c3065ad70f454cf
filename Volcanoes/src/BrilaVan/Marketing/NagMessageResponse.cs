/*
 * Data holder for a nag message from the hosted service, with a title, text and link.
 */
namespace BrilaVan.Marketing
{
    public class NagMessageResponse
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Url { get; set; }
        public NagMessageResponse()
        {
        }
    }
}
