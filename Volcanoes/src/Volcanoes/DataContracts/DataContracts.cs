/*
 * Defines the body sent to register a device for alerts, and Location, which holds a watched
 * place, its alert settings and the text derived from them.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using BrilaVan.Utils;
using System.Net.Http;

namespace Volcanoes.DataContracts
{
	public class RegisterDeviceRequest
	{
		public string deviceToken { get; set; }
		public string platform { get; set; }
		public List<string> segment { get; set; }
		public string senderId { get; set; }
	}

	public class Location
	{
		public string Name { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public string Token { get; set; }
		/// <summary>
		/// Distance starts at 100 unless it is set. DistanceText passes it to DistanceHelper
		/// together with the " and less" suffix.
		/// </summary>
		public int Distance { get; set; } = 100;
		public AlertLevel AlertLevel { get; set; }
		public string Sound { get; set; }
		public bool AshAlert { get; set; }
		public string Platform { get; set; }

		public string Display
		{
			get
			{
				// A place with no name falls back to its coordinates, formatted to four decimals.
				if (string.IsNullOrEmpty(Name))
					return LocationText; // Lat: 63.9218, Lon: -18.6550
				return Name;
			}
		}

		public string Snippet
		{
			get
			{
				return Display + "Tap For More Info>>";
			}
		}

		public string LocationText
		{
			get
			{
				return string.Format(Extension.GetText("Lat: {0:0.0000}, Lon: {1:0.0000}"), Latitude, Longitude);
			}
		}

		public string DistanceText
		{
			get
			{
				return DistanceHelper.DistanceText(Distance, false, Extension.GetText(" and less"));
			}
		}

		public string SoundText
		{
			get
			{
				// An empty Sound is reported as null, the same as an unset one.
				if (!string.IsNullOrEmpty(Sound))
					return Sound;
				return null;
			}
		}
	}
}
