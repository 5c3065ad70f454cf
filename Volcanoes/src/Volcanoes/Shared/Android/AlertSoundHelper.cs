/*
 * Keeps a static table from alert-sound display names to raw resource paths, and converts between
 * names, paths and positions. Positions are indexes into AlertSounds, a fresh list of the table's
 * keys, so an index saved before SetVibration removes "Vibration" may name a different sound
 * afterwards. Lookups that find nothing give null, or -1 for indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.OS;

namespace Volcanoes.Shared.Android
{
	public class AlertSoundHelper
	{
		static readonly Dictionary<string, string> alertSounds = new Dictionary<string, string>
			{
				{"None", null},
				{"Vibration", "raw/silent.mp3"},
				{"Tri-tone", "raw/sms_received1.wav"},
                {"Siren", "raw/alert1.mp3"},
				{"Alert", "raw/alert2.mp3" },
				{"Emergency", "raw/alert3.mp3" },
				{"Beep", "raw/alert4.mp3" },
			};

		public static void SetVibration(Context appContext)
		{
			var vibrator = appContext.GetSystemService("vibrator");

			alertSounds.Remove("Vibration");
		}

		public static List<string> AlertSounds => alertSounds.Keys.ToList();

		public static string AlertSoundFile(string name)
		{
			string filename = null;
			alertSounds.TryGetValue(name, out filename);
			return filename;
		}

		/// <summary>
		/// The path is lowercased first, so a mixed-case path still matches; a null path matches
		/// the "None" entry, whose value is null, and returns "None".
		/// </summary>
		public static string AlertSoundByFilename(string filename)
		{
			string result = null;
			if (filename != null)
				filename = filename.ToLowerInvariant();

			if (alertSounds.ContainsValue(filename))
				result = alertSounds.FirstOrDefault(x => x.Value == filename).Key;

			return result;
		}

		public static int AlertSoundIndexByFilename(string filename)
		{
			return AlertSoundIndex(AlertSoundByFilename(filename));
		}

		public static string AlertSoundFile(int idx)
		{
			return AlertSoundFile(AlertSoundByIndex(idx));
		}

		public static int AlertSoundIndex(string name)
		{
			return AlertSounds.IndexOf(name);
		}

		public static string AlertSoundByIndex(int idx)
		{
			var list = AlertSounds;

			if (idx < 0 || idx >= list.Count)
				return null;

			return list[idx];
		}
	}
}
