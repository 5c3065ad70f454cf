/*
 * Runs a search from the action bar and shows the results in a grid, in one of two modes set by
 * the static CurrentType. In Volcanoes mode, a query matches volcano names in the local repository
 * plus places from the geocoder; a tap selects the first home list item and hands the result to
 * the map. In Locations mode, the query goes only to the geocoder; a tap saves the place as a user
 * location and closes LocationSearchActivity. OnCreateOptionsMenu wires up the SearchView. Its
 * submit handler drops repeats within one second and collapses the search item after a search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using BrilaVan.Utils;
using Volcanoes;

namespace com.brilavan.volcanoes
{
    public class SearchFragment : AndroidX.Fragment.App.Fragment, MenuItemCompat.IOnActionExpandListener
    {
        public enum Type
        {
            Volcanoes,
            Locations
        }

        /// <summary>
        /// Static, so every instance shares the mode, and it must be set before the fragment
        /// creates its view and menu.
        /// </summary>
        public static Type CurrentType;

        /// <summary>
        /// Assigned in OnCreateOptionsMenu. HideKeyboard reads its window token, so the menu must
        /// be created first.
        /// </summary>
        SearchView searchView;
        DateTime lastSearchTime;
        /// <summary>
        /// Values and Locations stay null until a search succeeds in the matching mode. Until then
        /// the grid has no rows to tap.
        /// </summary>
        List<Volcano> Values;
        List<Volcanoes.DataContracts.Location> Locations;

        /// <summary>
        /// Collapse follows each completed search, so the keyboard is dismissed along with it.
        /// </summary>
        public bool OnMenuItemActionCollapse(IMenuItem item)
        {
            this.HideKeyboard();
            return true;
        }

        public bool OnMenuItemActionExpand(IMenuItem item)
        {
            var menuView = (SearchView)item.ActionView;
            // The hint is the search label followed by three dots.
            menuView.SetQueryHint($"{Resources.GetString(Resource.String.MenuSearch)}...");
            menuView.RequestFocus();
            return true;
        }

        public SearchFragment()
        {
            RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            //GUI
            switch (CurrentType)
            {
                case Type.Volcanoes:
                    Activity.Title = Resources.GetString(Resource.String.MenuSearch);
                    break;
                case Type.Locations:
                    Activity.Title = Resources.GetString(Resource.String.MenuAddLocation);
                    break;
            }
            this.HasOptionsMenu = true;
            var view = inflater.Inflate(Resource.Layout.Search, null);
            view.FindViewById<GridView>(Resource.Id.grid).ItemClick += GridOnItemClick;
            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.SearchMenu, menu);
            var searchItem = menu.FindItem(Resource.Id.action_search);

            var searchManager = (SearchManager)Activity.GetSystemService(Context.SearchService);

            searchView = (SearchView)searchItem.ActionView;
            MenuItemCompat.SetShowAsAction(searchItem, MenuItemCompat.ShowAsActionIfRoom | MenuItemCompat.ShowAsActionCollapseActionView);
            MenuItemCompat.SetActionView(searchItem, searchView);
            searchView.SetSearchableInfo(searchManager.GetSearchableInfo(Activity.ComponentName));
            searchView.SetIconifiedByDefault(false);

            searchView.QueryTextSubmit += async (sender, e) =>
            {
                // Handled before the first await and any return, so the SearchView never goes on
                // to its default search.
                e.Handled = true;
                //Avoid multiple search calls
                var currentTime = DateTime.Now;
                // lastSearchTime starts at DateTime.MinValue, so the first submit passes. After a
                // submit is accepted at 0 s, one at 0.6 s is dropped and one at 1.2 s runs.
                // Dropped submits do not move the window.
                if (currentTime > lastSearchTime.AddSeconds(1))
                    lastSearchTime = currentTime;
                else
                    return;
                //Search
                var query = e.Query;
                // Null, empty or whitespace-only queries do nothing.
                if (query != null && query.Trim() != "")
                {
                    switch (CurrentType)
                    {
                        case Type.Volcanoes:
                            await DoSearch(query);
                            break;
                        case Type.Locations:
                            await SearchLocations(query);
                            break;
                    }

                    var item = menu.FindItem(Resource.Id.action_search);
                    item?.CollapseActionView();
                }
            };
            // Typing is only marked handled, so searches start only on submit.
            searchView.QueryTextChange += (sender, e) => e.Handled = true;

            searchItem = menu.FindItem(Resource.Id.action_search);
            if (searchItem != null)
            {
                // Registers this fragment for expand and collapse, so the hint, focus and keyboard
                // handling run.
                MenuItemCompat.SetOnActionExpandListener(searchItem, this);
                MenuItemCompat.SetActionView(searchItem, searchView);
            }
        }

        private async Task DoSearch(string query)
        {
            try
            {
                //Volcanoes list from database
                var values = AllVolcanoesRepository.GetVolcanoesByName(query);

                //Locations list from geocoding api
                var locations = await GeocodingHelper.GetCoordinatesByName(query);
                // Geocoded places are added after the name matches as Volcano objects with
                // ActivityType "Location". For example, 2 name matches and 3 places give 5 rows,
                // with the places last.
                foreach (var location in locations)
                {
                    values.Add(new Volcano
                    {
                        Name = location.Name,
                        Latitude = location.Latitude,
                        Longitude = location.Longitude,
                        ActivityType = "Location"
                    });
                }

                // Values is only replaced with the grid's list, so taps index what is shown.
                Values = values;
                var grid = Activity.FindViewById<GridView>(Resource.Id.grid);
                grid.Adapter = new TitleAdapter(Activity, Values);
            }
            catch (Exception ex)
            {
                // Any failure, including a null result from either lookup, is only logged, and the
                // grid and Values keep what they showed before.
                Console.WriteLine("Error searching volcanoes: " + ex.Message);
            }
        }

        async Task SearchLocations(string query)
        {
            List<SearchResult> values = null;
            try
            {
                values = await GeocodingHelper.GetCoordinatesByName(query);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error searching locations: " + ex.Message);
            }
            // A failed lookup or a null geocoding result leaves the previous Locations list and
            // grid in place.
            if (values == null) return;

            // A new list replaces the previous one and the grid is rebound to it, so positions in
            // the click handler index the rows shown.
            Locations = new List<Volcanoes.DataContracts.Location>();
            foreach (var searchResult in values)
            {
                var location = new Volcanoes.DataContracts.Location
                {
                    Name = searchResult.Name,
                    Latitude = searchResult.Latitude,
                    Longitude = searchResult.Longitude
                };
                Locations.Add(location);
            }

            var grid = Activity.FindViewById<GridView>(Resource.Id.grid);
            grid.Adapter = new TitleLocationAdapter(Activity, Locations);
        }

        async void GridOnItemClick(object sender, AdapterView.ItemClickEventArgs itemClickEventArgs)
        {
            switch (CurrentType)
            {
                case Type.Volcanoes:
                    HomeView.Instance.ListItemClicked(0);
                    // After the home view switches to its first item, the result is handed over
                    // through MapFragment's static LocationToSelect.
                    MapFragment.LocationToSelect = Values[itemClickEventArgs.Position];
                    Flurry.Analytics.FlurryAgent.LogEvent("Invoked Locate feature");
                    break;
                case Type.Locations:
                    var location = Locations[itemClickEventArgs.Position];
                    // Tagged with the "android" platform before saving. The activity finishes only
                    // after AddLocation completes.
                    location.Platform = "android";
                    await Volcanoes.Shared.Android.Helpers.LocationHelper.AddLocation(location);
                    LocationSearchActivity.Instance.Finish();
                    break;
            }
        }

        void HideKeyboard()
        {
            var inputMethodManager = (InputMethodManager)Activity?.GetSystemService(Context.InputMethodService);
            // Both calls are null-conditional, so a fragment with no Activity skips hiding.
            inputMethodManager?.HideSoftInputFromWindow(searchView.WindowToken, 0);
        }
    }
}
