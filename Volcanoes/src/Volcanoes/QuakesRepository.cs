/*
 * Fetches recent earthquakes from a hosted seismic service and maps them to QuakeInfo items.
 * GetQuakesList calls GetRecentQuakesAdvanced, which sends a PUT with fixed search parameters in
 * the path. For a non-default magnitude it also puts the user's places in the body. Both fetch
 * methods block on the network call and turn failures into null; GetQuakesList then returns an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using BrilaVan.Utils;
using OzQuake;
using OzQuakeModel;

namespace Volcanoes
{
	public class QuakesRepository
	{
		const string sHostedServiceUrl = "http://seismic-feed.example/api/earthquakes";

		public static List<QuakeInfo> GetQuakesList(List<Volcanoes.DataContracts.Location> locations = null, int magnitude = 4)
		{
			var quakes = GetRecentQuakesAdvanced(locations, magnitude);

			var infos = new List<QuakeInfo>();
			if (quakes != null)
			{
				foreach (var quake in quakes)
				{
					var info = new QuakeInfo
					{
						Depth = (int)quake.DepthKm,
						Latitude = quake.Latitude,
						Link = quake.Link,
						Longitude = quake.Longitude,
						Magnitude = quake.Magnitude,
						Name = quake.Name,
						TimeUtc = quake.DateAndTimeUTC,
					};

					infos.Add(info);
				}
			}
			return infos;
		}

		public static List<Quake> GetRecentQuakes()
		{		
			double minMagnitude = 4;
			int numOfDays = 7;
			// Builds a path ending in /recentquakes/4/7, meaning magnitude 4 over 7 days.
			string url = string.Format(QuakesRepository.sHostedServiceUrl + "/recentquakes/{0}/{1}", minMagnitude, numOfDays);
			return Task.Run(async () =>						
			{
				try
				{
					return await RestWebService.GetDataAsync<List<Quake>>(new Uri(url), HttpMethod.Put);
				}
				catch (Exception ex)
				{
					return null;
				}
			}).Result;
		}

		public static List<Quake> GetRecentQuakesAdvanced(List<Volcanoes.DataContracts.Location> locations, int locationMagnitude)
		{
			List<Quake> quakes = null;
			List<MyPlace> places = null;

			// Places are sent only when a location list is given and the magnitude differs from 4.
			// Otherwise places stays null and null is passed as the body.
			if (locations != null && locationMagnitude != 4)
			{
				places = new List<MyPlace>();

				foreach (var location in locations)
				{
					var place = new MyPlace
					{
						Distance = location.Distance,
						Latitude = location.Latitude,
						Longitude = location.Longitude,
						Magnitude = locationMagnitude,
						Name = location.Name,
					};
					places.Add(place);
				}
			}

			DateTime dt = DateTime.Now;
			dt = dt.ToUniversalTime();
			double magnitude = 4;
			int days = 7;
			int offset = 0;
			int distance = 300;
			string source = "All Sources";
			string order = "Date";
			int currentRecords = 0;
			int totalRecords = 0;
			// The path holds nine segments in a fixed order. The time segment is the current UTC
			// time as a 14-digit yyyyMMddHHmmss value.
			string url = QuakesRepository.sHostedServiceUrl + string.Format("/recentquakesadvanced/{0}/{1}/{2}/{3}/{4}/{5}/{6}/{7}/{8}", 
				magnitude, days, dt.ToString("yyyyMMddHHmmss"), offset, distance, source, order, currentRecords, totalRecords);
			try
			{
				var advancedQuakes = Task.Run(async () =>						
				{
					return await RestWebService.GetDataAsync<AdvancedSearchResult>(new Uri(url), HttpMethod.Put, places);
				}).Result;
				// A null result leaves quakes null, as a failed request does.
				if (advancedQuakes != null)
					quakes = advancedQuakes.List;
			}
			catch (Exception ex)
			{
			}
			return quakes;
		}
	}
}
