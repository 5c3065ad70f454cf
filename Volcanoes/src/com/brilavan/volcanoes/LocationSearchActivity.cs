/*
 * Hosts a SearchFragment in location mode on a placeholder layout. The activity exposes itself
 * through a static Instance.
 */
using AndroidX.Fragment.App;

using Android.App;
using Android.OS;

using Volcanoes;

namespace com.brilavan.volcanoes
{
    [Activity(Label = "ocationSearch", ParentActivity = typeof(HomeView))]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "com.brilavan.volcanoes.HomeView")]
    public class LocationSearchActivity : BaseActivity
    {
        protected override int LayoutResource
        {
            get { return Resource.Layout.fragment_placeholder; }
        }

        public static LocationSearchActivity Instance = null;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The static search type is set first so it is in place when the fragment below is
            // created.
            SearchFragment.CurrentType = SearchFragment.Type.Locations;
            Title = Resources.GetString(Resource.String.Locations);

            Instance = this;
            var fragment = new SearchFragment();
            SupportFragmentManager
                .BeginTransaction()
                .Replace(Resource.Id.fragment_container, fragment)
                .CommitAllowingStateLoss();
        }
    }
}
