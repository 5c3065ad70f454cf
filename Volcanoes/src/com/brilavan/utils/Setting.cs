namespace com.brilavan.utils
{
    /// <summary>
    /// Plain (unencrypted) string settings; GetSetting returns null for a name never stored.
    /// </summary>
    public static class Setting
    {
        public static string GetSetting(string name)
        {
            return new DroidSettingService().GetSetting<string>(name, false);
        }

        public static void SetSetting(string name, string value)
        {
            new DroidSettingService().SetSetting<string>(name, value, false);
        }
    }
}
