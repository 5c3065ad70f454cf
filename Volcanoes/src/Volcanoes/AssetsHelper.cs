/*
 * Exposes the assets of a static Android context; ApplicationContext must be set before any
 * repository opens a bundled database.
 */
using Android.Content;
using Android.Content.Res;

namespace Volcanoes
{
    public class AssetsHelper
    {
		static public Context ApplicationContext=null;

        public static AssetManager Assets
        {
            get
            {
				return ApplicationContext.Assets;
            }
            private set
            {
            }
        }
    }
}
