/*
 * Registers and unregisters a device token for push alerts, uploads the user's watched locations
 * for that token, and asks the server to send a test notification. Register and Unregister each
 * build a RegisterDeviceRequest and block until PostToken has sent it as JSON by POST. The
 * location upload and the test call are async and report failure as false rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Volcanoes.DataContracts;
using BrilaVan.Utils;

namespace Volcanoes
{
	public class TokenRegistrationHelper
	{
		/// <summary>
		/// These static initializers read ApiUrl. Because it is a const, its value is already in
		/// place whatever order the declarations come in.
		/// </summary>
		static string RegisterUrl = ApiUrl + "/alert/register";
		static string UnregisterUrl = ApiUrl + "/alert/unregister";
		static string LocationUrl = ApiUrl + "/location";

		private const string ApiUrl = "https://eruption-alerts.example/api";

		public static void Register(List<string> channel, string token, string platform, string senderId = null)
		{
			RegisterDeviceRequest req = new RegisterDeviceRequest
			{
				deviceToken = token,
				platform = platform,
				segment = channel,
				senderId = senderId
			};

			Task.Run(async () =>
			{
				await PostToken(req, RegisterUrl);
			}).Wait();
		}

		public static void Unregister(string token, string platform, string senderId = null)
		{
			// Unregister leaves segment null, so the device is named only by token, platform and
			// sender id.
			RegisterDeviceRequest req = new RegisterDeviceRequest
			{
				deviceToken = token,
				platform = platform,
				senderId = senderId
			};

			Task.Run(async () =>
			{
				await PostToken(req, UnregisterUrl);
			}).Wait();
		}

		/// <summary>
		/// True when the server took the places; false without a token or when the upload fails.
		/// </summary>
		public static async Task<bool> UpdateLocationsForToken(string deviceToken, List<Location> locations)
		{
			if (string.IsNullOrEmpty(deviceToken))
				return false;

			// The token becomes the last path segment of the location URL.
			string url = LocationUrl + string.Format("/{0}", deviceToken);
			try
			{
				return await RestWebService.GetDataAsync<bool>(new Uri(url), HttpMethod.Put, locations);
			}
			catch (Exception ex)
			{
				return false;
			}
		}

		static async Task PostToken(RegisterDeviceRequest req, string url)
		{
			try
			{
				var httpContent = new StringContent(JsonConvert.SerializeObject(req), Encoding.UTF8, "application/json");
				using (var httpClient = new HttpClient())
				{
					var request = new HttpRequestMessage()
					{
						RequestUri = new Uri(url),
						Method = HttpMethod.Post,
						Content = httpContent
					};

					using (var response = await httpClient.SendAsync(request).ConfigureAwait(false))
					{
						if (response.IsSuccessStatusCode)
						{
							return;
						}

						// Statuses other than 500 and 403 throw with only the status code, and
						// those two throw with the response body. Neither exception matches the
						// handlers below, so it reaches the caller of Register or Unregister
						// wrapped by Wait.
						if (response.StatusCode != System.Net.HttpStatusCode.InternalServerError && response.StatusCode != System.Net.HttpStatusCode.Forbidden)
							throw new Exception("HTTP Error " + response.StatusCode.ToString());

						var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
						throw new Exception("HTTP error: " + content);
					}
				}
			}
			catch (System.Net.WebException ex)
			{
				// Handle the WebException
				if (ex.Response != null)
				{
					using (var exResponse = (System.Net.HttpWebResponse)ex.Response)
					{
					}
				}
				// A WebException is rethrown after its response has been disposed.
				throw;
			}
			catch (System.Net.Http.HttpRequestException ex) // Internet connection, denied etc.
			{
				// Internet / connection problem, thus cancel update 
				return;
			}
			catch (OperationCanceledException ex)
			{
				if (ex.CancellationToken.IsCancellationRequested)
				{
				}
			}
		}

		public static async Task<bool> SendTestNotification(string deviceToken, string sound, bool playSoundInSilentMode)
		{
			if (string.IsNullOrEmpty(deviceToken))
				return false;
			if (string.IsNullOrEmpty(sound))
				sound = "default";

			// A value that starts with the folder prefix loses it, so "Sounds/bell.caf" becomes
			// "bell.caf".
			string removeString = "Sounds/";
			if (sound.Contains(removeString))
				sound = sound.Substring(removeString.Length, sound.Length - removeString.Length);

			// The path carries the language "en", the sound name and the token. With no sound
			// given it ends in /alert/test/en/default/ followed by the token.
			var url = ApiUrl + "/alert/test/en/" + sound + "/" + deviceToken;
			try
			{
				return await RestWebService.GetDataAsync<bool>(new Uri(url), HttpMethod.Get);
			}
			catch (Exception ex)
			{
			}
			return false;
		}

	}
}
