using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrilaVan.Utils;
using VolcanoService.DataContracts;

namespace Volcanoes
{
	/// <summary>
	/// SO2 regions, their records and the records' images from the alert server; failures throw.
	/// </summary>
	public class SO2Repository
	{
		private const string ApiUrl = "https://eruption-alerts.example/api";

		public static async Task<List<SO2RegionResponse>> GetRegionsAsync()
		{
			return await RestWebService.GetDataAsync<List<SO2RegionResponse>>(new Uri(ApiUrl + "/so2/regions"));
		}

		public static async Task<List<SO2RecordResponse>> GetRegionRecordsAsync(int regionId, bool descending)
		{
			string url = ApiUrl + string.Format("/so2/regions/{0}/records?descending={1}", regionId, descending ? "true" : "false");
			return await RestWebService.GetDataAsync<List<SO2RecordResponse>>(new Uri(url));
		}

		/// <summary>
		/// The server sends the image as a base64 JSON string.
		/// </summary>
		public static async Task<byte[]> GetRecordImageAsync(int recordId)
		{
			return await RestWebService.GetDataAsync<byte[]>(new Uri(ApiUrl + string.Format("/so2/records/{0}/image", recordId)));
		}
	}
}
