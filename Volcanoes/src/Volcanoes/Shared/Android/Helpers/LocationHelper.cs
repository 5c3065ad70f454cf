using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Location = Volcanoes.DataContracts.Location;
using System.Linq;
using Newtonsoft.Json;

namespace Volcanoes.Shared.Android.Helpers
{
    /// <summary>
    /// Keeps the device's watched places in memory and in preferences, along with a changed flag
    /// that drives the server sync.
    /// </summary>
    public static class LocationHelper
    {
        static List<Location> _locations;
        static bool _hasChanges = false;
        // Held while the list changes or is copied, since the sync timer reads it on a pool thread.
        static readonly object _gate = new object();
		private static DateTime _dateSync = DateTime.MinValue;
		private const int SyncFrequencyInSeconds = 1;
		private const float Delta = 0.001f;

		/// <summary>
		/// Loads the stored places and flag first, so a change left unsent by a previous run is
		/// sent right away and then checked every second.
		/// </summary>
		static LocationHelper()
        {
            GetLocationsFromSettings();
			SendLocationsToServer();
 			InitSyncTimer();
		}

		static void InitSyncTimer()
		{
			var timerSync = new System.Timers.Timer
			{
				Interval = SyncFrequencyInSeconds * 1000
			};
			// The timer runs on a pool thread, so it reads the list under the lock that UI code
			// takes to change it.
			timerSync.Elapsed += (sender, e) =>
			{
				SendLocationsToServer();
			};
			timerSync.Enabled = true;
		}

		public static List<Location>Locations
        {
            get
            {
                if (_locations != null) return _locations;
                GetLocationsFromSettings();
                return _locations;
            }
            set
            {
                _locations = value;
                _hasChanges = true;
                SaveLocationsToSettings();
            }
        }

        public static async Task<bool> AddLocation(Location location)
        {
            if (location == null)
                return false;

            if (_locations == null)
                GetLocationsFromSettings();

            foreach (var l in _locations)
            {
                // A place within 0.001 degrees of an existing one in both latitude and longitude
                // counts as a duplicate and is not added.
                if (Math.Abs(l.Latitude - location.Latitude) < Delta &&
                    Math.Abs(l.Longitude - location.Longitude) < Delta)
                    return false;
            }

            if (string.IsNullOrEmpty(location.Name))
            {
                // Places with no name are named by reverse geocoding from their coordinates before
                // they are saved.
                location.Name = await BrilaVan.Utils.GeocodingHelper.GetLocationsByCoordinate(location.Latitude, location.Longitude);
            }

            lock (_gate) _locations.Add(location);
            // The changed flag is set before the save, so it is stored too and a place added just
            // before the app closes is still sent on the next start.
            _hasChanges = true;
            return SaveLocationsToSettings();
        }
        public static bool RemoveLocationAt(int idx)
        {
            if (idx < 0 || idx >= Locations.Count)
                return false;

            lock (_gate) Locations.RemoveAt(idx);
            _hasChanges = true;
            return SaveLocationsToSettings();
        }
        public static bool ClearLocations()
        {
            // An empty or unloaded list returns true without saving.
            if (_locations == null || _locations.Count == 0)
                return true;

            lock (_gate) _locations.Clear();
            _hasChanges = true;
            return SaveLocationsToSettings();
        }
		public static void SetChanges()
		{
			_hasChanges = true;
		}

		public static bool SaveLocationsToSettings()
        {
            string jsonLocations;
            lock (_gate) jsonLocations = JsonConvert.SerializeObject(_locations);

			return (
			    Settings.SetSetting("Locations", jsonLocations) &&
			    Settings.SetSetting("LocationsSyncDate", _dateSync) &&
			    Settings.SetSetting("LocationsHasChanges", _hasChanges));
		}

        /// <summary>
        /// Fills the existing list in place, so references taken earlier stay valid. A parse
        /// failure is swallowed, which leaves whatever had been loaded up to that point.
        /// </summary>
        static bool GetLocationsFromSettings()
        {
            if (_locations == null)
                _locations = new List<Location>();

            try
            {
                var jsonLocations = (string)Settings.GetSetting("Locations", typeof(string));

                if (String.IsNullOrEmpty(jsonLocations))
                {
                    _locations.Clear();
                }
                else
                {
                    JsonConvert.PopulateObject(jsonLocations, _locations);
                }
            }
            catch (Exception)
            {
            }

            _dateSync = (DateTime)Settings.GetSetting("LocationsSyncDate", typeof(DateTime));
            _hasChanges = (bool)Settings.GetSetting("LocationsHasChanges", typeof(bool));
            return true;
        }

        private static async void SendLocationsToServer()
        {
            // The flag is cleared before the upload, so a change made during it is sent on a later
            // tick; an upload that fails sets it again.
            if (!_hasChanges)
                return;
			_hasChanges = false;

            var deviceToken = com.brilavan.utils.Setting.GetSetting("RegistrationId");
			List<Location> locations;
			lock (_gate) locations = _locations.ToList();
			if (!await Task.Run(() => TokenRegistrationHelper.UpdateLocationsForToken(deviceToken, locations)))
			{
				_hasChanges = true;
				return;
			}

			_dateSync = DateTime.Now;
			SaveLocationsToSettings();
		}
    }
}
