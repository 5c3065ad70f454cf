/*
 * Data holder for a coming-soon notice from the hosted service: title, message, expiry date and
 * image bytes.
 */
using System;
namespace BrilaVan.Marketing
{
    public class ComingSoonResponse
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public DateTime ExpiryDate { get; set; }
        public byte[] Image { get; set; }
    }
}
