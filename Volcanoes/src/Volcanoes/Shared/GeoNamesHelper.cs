/*
 * Maps the stored interface language to a language code the app supports, and falls back to
 * English.
 */
namespace Volcanoes.Shared
{
	public class GeoNamesHelper
	{
		public static string CurrentLanguage { get; set; }

		public static string GetAppLanguage()
		{
			string defaultLanguage = "en";
			if (string.IsNullOrEmpty(CurrentLanguage))
				return defaultLanguage;

			string language = CurrentLanguage;
			switch (language)
			{
				case "de":
				case "es":
				case "fr":
				case "it":
				case "ru":
					return language;
				// Simplified Chinese is shortened to "zh". Codes not listed, including regional
				// ones such as "de-AT", fall back to "en".
				case "zh-Hans":
					return "zh";
				default:
					return defaultLanguage;
			}
		}
	}
}
