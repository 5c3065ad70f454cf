using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace BrilaVan.Utils
{
    /// <summary>
    /// JSON calls to the web services.
    /// </summary>
    public static class RestWebService
    {
        /// <summary>
        /// Sends body as JSON when it is not null and reads the JSON answer into T; an empty answer
        /// gives default(T) and a failed status throws.
        /// </summary>
        public static async Task<T> GetDataAsync<T>(Uri uri, HttpMethod method = null, object body = null)
        {
            using (var httpClient = new HttpClient())
            using (var request = new HttpRequestMessage(method ?? HttpMethod.Get, uri))
            {
                if (body != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

                using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
                {
                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                        throw new HttpRequestException("HTTP error " + (int)response.StatusCode + " from " + uri + ": " + content);

                    if (string.IsNullOrWhiteSpace(content))
                        return default(T);
                    return JsonConvert.DeserializeObject<T>(content);
                }
            }
        }
    }
}
