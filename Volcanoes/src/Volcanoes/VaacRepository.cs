/*
 * Downloads the latest volcanic ash advisories and copies each one into local VaacRecordItem,
 * LatLon and Area objects. It also lets callers find an advisory near a coordinate. GetLocations
 * fills the static Locations list and then calls InitUniqueLocations, which keeps only the newest
 * advisory for each volcano name. GetVaacRecordItem searches that reduced list within a 0.05
 * degree box, building the list first if it does not exist yet. GetVaacUrl maps the name of an
 * advisory centre to its web page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using BrilaVan.Utils;
using VaacParser;

namespace Volcanoes
{
	/// <summary>
	/// Holds one advisory: its text fields, its position, and four ash cloud areas, one observed
	/// and three forecast for 6, 12 and 18 hours.
	/// </summary>
	public class VaacRecordItem
	{
		public string ObjectId { get; set; }
		public string Data { get; set; }
		public DateTime Received { get; set; }
		public string VA { get; set; }
		public string Vaac { get; set; }
		public string Volcano { get; set; }
		public string Psn { get; set; }
		public LatLon PsnCoord { get; set; }
		public string Area { get; set; }
		public string InfoSource { get; set; }
		public string AviationColorCode { get; set; }
		public string EruptionDetails { get; set; }
		public string ObsVaCld { get; set; }
		public Area ObsVaCldArea { get; set; }
		public string ObsVaCld6Hrs { get; set; }
		public Area ObsVaCld6HrsArea { get; set; }
		public string ObsVaCld12Hrs { get; set; }
		public Area ObsVaCld12HrsArea { get; set; }
		public string ObsVaCld18Hrs { get; set; }
		public Area ObsVaCld18HrsArea { get; set; }
		public string Rmk { get; set; }
		/// <summary>
		/// True when any of the four areas has at least one point.
		/// </summary>
		public bool HasAshClouds 
		{ 
			get 
			{ 
				return 
					ObsVaCldArea.Points.Count > 0 ||
					ObsVaCld6HrsArea.Points.Count > 0 ||
					ObsVaCld12HrsArea.Points.Count > 0 ||
					ObsVaCld18HrsArea.Points.Count > 0;
			} 
			private set {} 
		}

		public double GetDistance()
		{
			// Distance from the position stored in Volcano.CurrentLatitude and
			// Volcano.CurrentLongitude to this advisory's position, computed by DistanceHelper.
			return DistanceHelper.GetDistance(Volcanoes.Volcano.CurrentLatitude, Volcanoes.Volcano.CurrentLongitude, PsnCoord.Latitude, PsnCoord.Longitude);
		}

		public override string ToString()
		{
			string psncoord = string.Empty;
			// A missing position prints as an empty value.
			if (PsnCoord != null)
				psncoord = PsnCoord.ToString();
			return "VA: " + VA + Environment.NewLine + "VAAC: " + Vaac + Environment.NewLine + "VOLCANO: " + Volcano + Environment.NewLine + "PSN: " + Psn + Environment.NewLine + "PSNCoord: " + psncoord + Environment.NewLine + "InfoSource: " + InfoSource + Environment.NewLine + "AviationColorCode: " + AviationColorCode + Environment.NewLine + "EruptionDetails " + EruptionDetails + Environment.NewLine + "ObsVaCld: " + ObsVaCld + Environment.NewLine + "ObsVaCld6Hrs: " + ObsVaCld6Hrs + Environment.NewLine + "ObsVaCld12Hrs: " + ObsVaCld12Hrs + Environment.NewLine + "ObsVaCld18Hrs: " + ObsVaCld18Hrs + Environment.NewLine + "ObsVaCldArea: " + ObsVaCldArea + Environment.NewLine + "ObsVaCld6HrsArea: " + ObsVaCld6HrsArea + Environment.NewLine + "ObsVaCld12HrsArea: " + ObsVaCld12HrsArea + Environment.NewLine + "ObsVaCld18HrsArea: " + ObsVaCld18HrsArea + Environment.NewLine + "Rmk: " + Rmk;
		}
	}

	public class LatLon
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public override string ToString()
		{
			// Prints latitude and longitude separated by one space.
			return Latitude.ToString() + " " + Longitude.ToString();
		}
	}

	public class Area
	{
		public List<LatLon> Points;
		public Area()
		{
			Points = new List<LatLon>();
		}
		/// <summary>
		/// Joins the points with " * " and then removes the trailing separator, so two points give
		/// "1 2 * 3 4". An area with no points gives an empty string.
		/// </summary>
		public override string ToString()
		{
			string temp = string.Empty;
			foreach (var p in Points)
			{
				temp += p.ToString() + " * ";
			}
			string retValue = string.Empty;
			if (!string.IsNullOrEmpty(temp))
				retValue = temp.Remove(temp.LastIndexOf(" * ")).Trim();
			return retValue;
		}
	}

	public class VaacRepository
	{
		/// <summary>
		/// Locations holds every advisory from the last download, and UniqueLocations holds the
		/// newest one for each volcano.
		/// </summary>
		public static List<VaacRecordItem> Locations { get; set; }
		static List<VaacRecordItem> UniqueLocations { get; set; }

		const string Url = "https://eruption-alerts.example/api/alert/latest";
		/// <summary>
		/// Half the width of the search box, in degrees.
		/// </summary>
		const double delta = 0.05;

		public static async Task<List<VaacRecordItem>> GetLocations()
		{
			// Locations is replaced at the start, so a failed download leaves it empty instead of
			// keeping older data.
			Locations = new List<VaacRecordItem>();
			List<VaacParser.VaacRecordItem> res = null;
			try
			{
				// Any download error is swallowed, and res stays null.
				res = await RestWebService.GetDataAsync<List<VaacParser.VaacRecordItem>>(new Uri(Url));
			}
			catch (Exception ex)
			{
			}
			if (res != null && res.Count > 0)
			{
				foreach (var record in res)
				{
					// Each of the four areas is copied into a new Area of local LatLon points.
					Area obsVaCldArea = GetArea(record.ObsVaCldArea);
					Area obsVaCld6HrsArea = GetArea(record.ObsVaCld6HrsArea);
					Area obsVaCld12HrsArea = GetArea(record.ObsVaCld12HrsArea);
					Area obsVaCld18HrsArea = GetArea(record.ObsVaCld18HrsArea);
					var loc = new VaacRecordItem
					{
						ObjectId = record.ObjectId,
						Received = record.Received,
						Volcano = record.Volcano,
						Area = record.Area,
						Rmk = record.Rmk,
						VA = record.VA,
						PsnCoord = new LatLon { Latitude = record.PsnCoord.Latitude , Longitude = record.PsnCoord.Longitude },
						AviationColorCode = record.AviationColorCode,
						EruptionDetails = record.EruptionDetails,
						Vaac = record.Vaac,
						InfoSource = record.InfoSource,
						Data = record.Data,
						ObsVaCldArea = obsVaCldArea,
						ObsVaCld6HrsArea = obsVaCld6HrsArea,
						ObsVaCld12HrsArea = obsVaCld12HrsArea,
						ObsVaCld18HrsArea = obsVaCld18HrsArea
					};
					Locations.Add(loc);
				}
			}
			Console.WriteLine("Got Locations: " + Locations.Count.ToString());
			try
			{
				// Errors while building the unique list are swallowed, so the downloaded list is
				// still returned.
				InitUniqueLocations();
			}
			catch (Exception ex)
			{
			}

			return Locations;
		}

		public static VaacRecordItem GetVaacRecordItem(double latitude, double longitude)
		{
			Console.WriteLine("GetVaacRecordItem, coords: " + latitude.ToString() + ", " + longitude.ToString());

			// If the unique list has not been built, it is built from the current Locations. A
			// failure there returns null.
			if (UniqueLocations == null)
			{
				try
				{
					InitUniqueLocations();
				}
				catch (Exception ex)
				{
					return null;
				}
			}

			// For example, longitude 179.98 gives from 179.93 and to 180.03, and to then wraps to
			// -179.97.
			double fromLatitude = latitude - delta;
			double toLatitude = latitude + delta;
			double fromLongitude = longitude - delta;
			double toLongitude = longitude + delta;
			// A box over the 180 meridian goes on at -180, so from is positive and to negative.
			if (toLongitude > 180)
				toLongitude -= 360;
			if (fromLongitude < -180)
				fromLongitude += 360;

			IEnumerable<VaacRecordItem> query = UniqueLocations.AsEnumerable();

			// Exact match impossible, so match to distance
			try
			{
				// After wrapping, a positive from with a negative to marks a box that crosses the
				// meridian. That box is matched as two ranges, one from the from value up to 180
				// and one from -180 up to the to value.
				if (fromLongitude >= 0 && toLongitude < 0) // Around the 180 meridian						
					query = query.Where(e => e != null && e.PsnCoord != null && e.PsnCoord.Longitude > fromLongitude && e.PsnCoord.Longitude < 180 || e.PsnCoord.Longitude > -180 && e.PsnCoord.Longitude < toLongitude).ToList();
				else
					query = query.Where(e => e != null && e.PsnCoord != null && e.PsnCoord.Longitude > fromLongitude && e.PsnCoord.Longitude < toLongitude).ToList();

				// Latitude bounds are strict, so an advisory exactly on an edge is not matched.
				query = query.Where(e => e != null && e.PsnCoord != null && e.PsnCoord.Latitude > fromLatitude && e.PsnCoord.Latitude < toLatitude).ToList();
			}
			catch (Exception ex)
			{
				// Any failure during filtering returns null.
				query = null;
			}

			if (query == null)
				return null;
			// When several advisories fall inside the box, the first one in UniqueLocations order,
			// which is newest first, is returned.
			return query.FirstOrDefault();
		}

		public static void InitUniqueLocations()
		{
			UniqueLocations = new List<VaacRecordItem>();
			if (Locations == null || Locations.Count == 0)
				return;
			// Items are visited newest first, so the first item seen for each volcano name is the
			// one kept. Of two advisories for the same volcano, the one with the later Received is
			// kept.
			foreach (var item in Locations.Where(e => e != null).OrderByDescending(e => e.Received))
			{
				// Checks the list kept so far for the same volcano name, which makes the loop
				// quadratic in the number of advisories.
				if (UniqueLocations.Where(e => e != null && e.Volcano == item.Volcano).Count() == 0)
				{
					UniqueLocations.Add(item);
				}
			}
			Console.WriteLine("Got unique locations: " + UniqueLocations.Count.ToString());
		}

		/// <summary>
		/// Copies each parser point into a new LatLon in the same order. The input list is expected
		/// to be non-null.
		/// </summary>
		static Area GetArea(List<VaacParser.LatLon> points)
		{
			Area area = new Area();
			area.Points = new List<LatLon>();
			foreach (var p in points)
			{
				LatLon l = new LatLon();
				l.Latitude = p.Latitude;
				l.Longitude = p.Longitude;
				area.Points.Add(l);
			}
			return area;
		}

		public static string GetVaacUrl(string vaac)
		{
			// Names must match exactly, including case. Unknown names return an empty string.
			switch (vaac)
			{
				case "Anchorage":
					return "http://vaac.arh.noaa.gov/list_vaas.php";                    //Anchorage alaska
				case "Buenos Aires":
					return "http://www.smn.gov.ar/?mod=vaac&id=1";                      //Buenos Aires argentina
				case "Darwin":
					return "http://www.bom.gov.au/info/vaac/advisories.shtml";          //Darwin australia
				case "London":
					return "http://www.metoffice.gov.uk/aviation/vaac/vaacuk.html";     //London uk
				case "Montreal":
					return "http://meteo.gc.ca/eer/vaac/index_e.html";                  //Montreal canada
				case "Tokyo":
					return "http://ds.data.jma.go.jp/svd/vaac/data/vaac_list.html";     //Tokyo japan
				case "Toulouse":
					return "http://www.meteo.fr/vaac/evaa.html";                        //Toulouse france
				case "Washington":
					return "http://www.ssd.noaa.gov/VAAC/messages.html";                //Washington dc usa
				case "Wellington":
					return "http://vaac.metservice.com/wellington";                     //Wellington new zealand
				default:
					return string.Empty;
			}
		}
	}
}
