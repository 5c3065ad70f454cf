/*
 * Turns the latest volcanic activity reports from the alert service into Volcano objects and keeps
 * them in a static list that is loaded the first time it is needed. It then answers bounding-box
 * queries against that list. GetActiveVolcanoes calls EnsureActiveVolcanoes, which downloads only
 * while the cached list is null or empty, so an empty download is tried again on the next query.
 * GetDescriptionIfActive builds a small box around a given volcano and returns the description of
 * the first volcano inside it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using BrilaVan.Utils;
using System.Xml.Serialization;

namespace Volcanoes
{
	public class ActiveVolcanoesRepository
	{
		private const string ApiUrl = "https://eruption-alerts.example/api";

		public static List<Volcano> DownloadActiveVolcanoes()
		{
			var locations = new List<Volcano>();

			// Task.Run(...).Result blocks the caller until the download finishes. Any exception
			// becomes null, and the method then returns an empty list.
			List<VolcanoService.Activity> activities = Task.Run(async () =>
			{					
				try
				{
					return await RestWebService.GetDataAsync<List<VolcanoService.Activity>>(new Uri(ApiUrl + "/activity/latest"));
				}
				catch (Exception ex)
				{
					return null;
				}
			}).Result;

			if (activities != null && activities.Count > 0)
			{
				foreach (var act in activities)
				{
					var loc = new Volcano
					{
						Name = act.Volcano,
						Description = act.Description + "<br/><br/><br/><br/>",
						Latitude = act.Coordinate.Latitude,
						Longitude = act.Coordinate.Longitude,
						ActivityType = act.ActivityType,
						ReportPeriod = act.ReportPeriod,
						Region = act.Region
					};
					locations.Add(loc);
				}
			}
			return locations;
		}

		public static List<Volcano> activeVolcanoes;
		public static List<Volcano> ActiveVolcanoes
		{
			get
			{
				return activeVolcanoes;
			}
			private set { activeVolcanoes = value;}
		}

		public static void EnsureActiveVolcanoes()
		{
			Console.WriteLine("EnsureActiveVolcanoes");
			// Once a non-empty list has been stored, later calls never download again.
			if (activeVolcanoes == null || activeVolcanoes.Count == 0)
			{
				activeVolcanoes = DownloadActiveVolcanoes();
			}
		}



		public static string GetDescriptionIfActive(Volcano location)
		{
			Console.WriteLine("GetDescriptionIfActive");
			// The box reaches 0.05 degrees each way; for example, latitude 63.63 gives 63.58 to
			// 63.68. The bounds are strict, so a point lying exactly on an edge is left out.
			var res = GetActiveVolcanoes(location.Latitude - 0.05, location.Latitude + 0.05, location.Longitude - 0.05, location.Longitude + 0.05).FirstOrDefault();
			if (res != null)
				return res.Description;
			return string.Empty;		
		}

		public static List<Volcano> GetActiveVolcanoes(double fromLatitude, double toLatitude, double fromLongitude, double toLongitude)
		{
			Console.WriteLine("GetActiveVolcanoes, coords: " + fromLatitude.ToString() + ", " + fromLongitude.ToString() + " - " + toLatitude.ToString() + ", " + toLongitude.ToString());
			EnsureActiveVolcanoes();

			IEnumerable<Volcano> query = ActiveVolcanoes.AsEnumerable();

			if (query == null)
				return null;

			// When the box crosses the 180 meridian, from is positive and to is negative, for
			// example 179.97 to -179.97. The filter then accepts longitudes above from or below
			// to, instead of between them.
			if (fromLongitude >= 0 && toLongitude < 0) // Around the 180 meridian
				query = query.Where(e => e.Longitude > fromLongitude && e.Longitude < 180 || e.Longitude > -180 && e.Longitude < toLongitude);
			else
				query = query.Where(e => e.Longitude > fromLongitude && e.Longitude < toLongitude);

			query = query.Where(e => e.Latitude > fromLatitude && e.Latitude < toLatitude);
			var res = query.ToList();
			Console.WriteLine("Found records: " + res.Count().ToString());
			return res;
		}
	}
}
