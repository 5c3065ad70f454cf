using System.IO;
using Volcanoes;

namespace com.brilavan.utils
{
    public static class FileAccessHelper
    {
        /// <summary>
        /// The file's path in the personal folder; a missing file is first copied there from the
        /// bundled asset of the same name.
        /// </summary>
        public static string GetLocalFilePath(string fileName)
        {
            var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), fileName);
            if (!File.Exists(path))
            {
                using (var assetStream = AssetsHelper.Assets.Open(fileName))
                using (var fileStream = File.Create(path))
                {
                    assetStream.CopyTo(fileStream);
                }
            }
            return path;
        }
    }
}
