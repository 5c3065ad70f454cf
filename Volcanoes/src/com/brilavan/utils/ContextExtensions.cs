using Android.Content;
using Android.Preferences;

namespace com.brilavan.utils
{
    public static class ContextExtensions
    {
        /// <summary>
        /// The default shared preferences, where the pro-features screen stores its values.
        /// </summary>
        public static ISharedPreferences GetPrefs(this Context context)
        {
            return PreferenceManager.GetDefaultSharedPreferences(context);
        }
    }
}
