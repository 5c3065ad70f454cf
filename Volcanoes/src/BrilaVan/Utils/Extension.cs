namespace BrilaVan.Utils
{
    public static class Extension
    {
        /// <summary>
        /// The English text as it is; the Android screens replace words with their localized
        /// strings afterwards.
        /// </summary>
        public static string GetText(this string text)
        {
            return text;
        }
    }
}
