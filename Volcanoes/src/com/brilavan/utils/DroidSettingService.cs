/*
 * Typed settings store with two backends. Plain values go into the private "Volcanoes"
 * SharedPreferences, using the method that matches T. Encrypted values go through
 * DroidKeyChainService as text, split into a head entry and a "_tail" entry. GetSetting turns any
 * exception into default(T). SetSetting lets exceptions through.
 */
using System;

using Android.Content;

using Volcanoes;

namespace com.brilavan.utils
{
	public class DroidSettingService
    {
        private const string SharedPreferencesName = "Volcanoes";
		/// <summary>
		/// An encrypted value is cut into a head of this many characters, and any rest goes into a
		/// second entry.
		/// </summary>
		private const int EncryptedValueMaxLength = 245;
        private const string TailKeySuffix = "_tail";

        /// <summary>
        /// Get setting value from local storage.  Should support Int, Bool, DateTime, Float, Long, String.
        /// </summary>
        public T GetSetting<T>(string name, bool isEncrypted)
        {
            try
            {
                if (isEncrypted)
                {
                    DroidKeyChainService keyChainService = new DroidKeyChainService();
                    var value = keyChainService.GetString(name);
                    var tailValue = keyChainService.GetString(name + TailKeySuffix);
                    // A missing part comes back as null and joins as empty, so a value with no
                    // tail reads back as its head alone.
                    var encryptedValue = value + tailValue;

                    if (string.IsNullOrEmpty(encryptedValue)) { return default(T); }

                    // For T of string the joined text is returned as it is.
                    if (encryptedValue is T) { return (T)(object)encryptedValue; }

                    try
                    {
                        // Other types are parsed from the text written by SetSetting, for example
                        // "True" gives true for T of bool.
                        return (T)Convert.ChangeType(encryptedValue, typeof(T));
                    }
                    catch (InvalidCastException)
                    {
                        // A FormatException is not caught here, but the outer catch still turns it
                        // into default(T).
                        return default(T);
                    }
                }
                else
                {
                    var sharedPreferences = AssetsHelper.ApplicationContext.GetSharedPreferences(SharedPreferencesName, FileCreationMode.Private);
                    // A missing key gives default(T) rather than the fallback of the Get methods.
                    if (!sharedPreferences.Contains(name)) { return default(T); }

                    // For a T not listed below, this stays null. Unboxing null to a value type
                    // then throws, and the catch returns default(T).
                    Object returnValue = null;
                    var type = typeof(T);

                    if (type == typeof(bool))
                    {
                        returnValue = sharedPreferences.GetBoolean(name, false);
                    }
                    else if (type == typeof(float))
                    {
                        returnValue = sharedPreferences.GetFloat(name, 0);
                    }
                    else if (type == typeof(int))
                    {
                        returnValue = sharedPreferences.GetInt(name, 0);
                    }
                    else if (type == typeof(string))
                    {
                        returnValue = sharedPreferences.GetString(name, string.Empty);
                    }
                    else if (type == typeof(long))
                    {
                        returnValue = sharedPreferences.GetLong(name, 0);
                    }
                    else if (type == typeof(DateTime))
                    {
                        // A DateTime is kept as whole seconds since DateTime.MinValue, so
                        // fractions of a second are lost, for example 1.5 seconds reads back as 1.
                        long seconds = sharedPreferences.GetLong(name, 0);

                        returnValue = DateTime.MinValue + TimeSpan.FromSeconds(seconds);
                    }

                    return (T)returnValue;
                }
            }
            catch (Exception)
            {
            }
            return default(T);
        }

        /// <summary>
        /// Set setting value in local storage.  Should support Int, Bool, DateTime, Float, Long, String.
        /// </summary>
        public void SetSetting<T>(string name, Object value, bool isEncrypted)
        {
            if (isEncrypted)
            {
                var keyChainService = new DroidKeyChainService();

                var valueString = string.Empty;
                // Only DateTime, bool and string are turned into text. Any other value becomes an
                // empty string.
                if (value is DateTime || value is bool)
                {
                    valueString = value.ToString();
                }
                else if (value is string)
                {
                    valueString = (string)value;
                }

				// For example, a 300-character value stores 245 characters here and the last 55
				// under name plus "_tail".
				var passwordString = valueString.Substring(0, Math.Min(EncryptedValueMaxLength, valueString.Length));

				keyChainService.SetString(name, passwordString);

				var tailString = string.Empty;
                if (valueString.Length > EncryptedValueMaxLength)
                {
                    tailString = valueString.Substring(EncryptedValueMaxLength);
                    keyChainService.SetString(name + TailKeySuffix, tailString);
                }
                else
                {
                    // A shorter value removes any old tail, so the read side does not append stale
                    // text.
                    keyChainService.RemoveKey(name + TailKeySuffix);
                }
            }
            else
            {
                var sharedPreferences = AssetsHelper.ApplicationContext.GetSharedPreferences(SharedPreferencesName, FileCreationMode.Private);

                var editor = sharedPreferences.Edit();

                // The value is unboxed to exactly T, with nothing to catch a failure. For example,
                // a boxed int passed with T of long throws InvalidCastException.
                var type = typeof(T);
                if (type == typeof(bool))
                {
                    editor.PutBoolean(name, (bool)value);
                }
                else if (type == typeof(float))
                {
                    editor.PutFloat(name, (float)value);
                }
                else if (type == typeof(int))
                {
                    editor.PutInt(name, (int)value);
                }
                else if (type == typeof(string))
                {
                    editor.PutString(name, (string)value);
                }
                else if (type == typeof(long))
                {
                    editor.PutLong(name, (long)value);
                }
                else if (type == typeof(DateTime))
                {
                    // Uses the same seconds-since-MinValue form that GetSetting reads back.
                    long seconds = (long)((DateTime)value).Subtract(DateTime.MinValue).TotalSeconds;
                    editor.PutLong(name, seconds);
                }
                // Commit writes synchronously before returning.
                editor.Commit();
            }
        }

        /// <summary>
        /// Remove setting from local storage.
        /// </summary>
        public void RemoveSetting(string name, bool isEncrypted)
        {
            if (isEncrypted)
            {
                // Both the head and the tail entries are removed.
                var keyChainService = new DroidKeyChainService();
                keyChainService.RemoveKey(name);
                keyChainService.RemoveKey(name + TailKeySuffix);
            }
            else
            {
                var sharedPreferences = AssetsHelper.ApplicationContext.GetSharedPreferences(SharedPreferencesName, FileCreationMode.Private);

                var editor = sharedPreferences.Edit();
                editor.Remove(name);
                editor.Commit();
            }
        }
    }
}
