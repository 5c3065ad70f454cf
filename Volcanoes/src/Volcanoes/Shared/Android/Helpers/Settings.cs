/*
 * Wraps the private "Volcanoes" shared-preferences file, with one editor opened in the static
 * constructor, and reads and writes it under one lock so calls from several threads don't
 * interleave. Int, float and bool values are stored natively; any other value is stored as its
 * ToString text, which GetSetting parses back when asked for a DateTime. Failures come back as
 * false or null rather than as exceptions.
 */
using System;

namespace Volcanoes.Shared.Android.Helpers
{
	public static class Settings
	{
		private static global::Android.Content.ISharedPreferences prefs;
		private static global::Android.Content.ISharedPreferencesEditor prefEditor;
		private static object _lock;

		static Settings()
		{
			_lock = new object();
			prefs = global::Android.App.Application.Context.GetSharedPreferences("Volcanoes", global::Android.Content.FileCreationMode.Private);
			prefEditor = prefs.Edit();
		}

		public static bool SetSetting(string key, object data)
		{
			lock (_lock)
			{
				try
				{
					if (prefEditor == null)
						return false;

					if (data is Int32)
					{
						var idata = (Int32)data;
						prefEditor.PutInt(key, idata);
					}
					else if (data is float)
					{
						var fdata = (float)data;
						prefEditor.PutFloat(key, fdata);
					}
					else if (data is Boolean)
					{
						var bdata = (Boolean)data;
						prefEditor.PutBoolean(key, bdata);
					}
					else
					{
						// A DateTime is stored here as text in the current culture's format, which
						// GetSetting reads with DateTime.TryParse; a null value throws here and is
						// reported as false.
						prefEditor.PutString(key, data.ToString());
					}

					prefEditor.Commit();
					return true;
				}
				catch
				{
					return false;
				}
			}
		}

		public static object GetSetting(string key, Type type)
		{
			lock (_lock)
			{
				try
				{
					if (prefs == null)
						return null;

					// Missing keys yield 0 or false, so an absent key can't be told from a stored
					// zero.
					if (type == typeof(Int32))
						return prefs.GetInt(key, 0);
					else if (type == typeof(float))
						return prefs.GetFloat(key, 0);
					else if (type == typeof(Boolean))
						return prefs.GetBoolean(key, false);
					else if (type == typeof(DateTime))
					{
						// A missing or unparsable date comes back as DateTime.MinValue.
						var sdate = prefs.GetString(key, null);
						DateTime dt = DateTime.MinValue;
						if (!string.IsNullOrEmpty(sdate))
							DateTime.TryParse(sdate, out dt);

						return dt;
					}
					else
						return prefs.GetString(key, null);
				}
				catch
				{
					return null;
				}
			}
		}
	}
}
