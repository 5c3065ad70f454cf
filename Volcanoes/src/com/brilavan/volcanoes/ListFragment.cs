/*
 * Lists the currently active volcanoes in a grid, shows their count in the screen title, and opens
 * InfoActivity with a volcano's HTML description on tap. Data load once per view creation: the
 * repository is made to read its list, each volcano gets its latest VAAC record, and an
 * ActivityAdapter shows the result. An empty or missing list leaves the grid empty and brings up
 * an error dialog.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using com.brilavan.utils;
using Volcanoes;

namespace com.brilavan.volcanoes
{
    public class ListFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Not null after OnCreateView, because a null repository list is replaced by an empty one.
        /// </summary>
        List<Volcano> Volcanoes;

        public ListFragment()
        {
            RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            //Ensure ActiveVolcanoes are read
            ActiveVolcanoesRepository.EnsureActiveVolcanoes();

            //Get data
            Volcanoes = ActiveVolcanoesRepository.ActiveVolcanoes ?? new List<Volcano>();

            //Set latest VAAC data
            foreach (var volcano in Volcanoes)
            {
                // Each volcano's VAAC record is looked up by its coordinates.
                volcano.LatestVaacRecord = VaacRepository.GetVaacRecordItem(volcano.Latitude, volcano.Longitude);
            }

            //Gui
            this.HasOptionsMenu = true;
            var view = inflater.Inflate(Resource.Layout.Volcanoes, null);

            //Title and sub-title
            UpdateTitle();

            var grid = view.FindViewById<GridView>(Resource.Id.grid);
            grid.Adapter = new ActivityAdapter(Activity, Volcanoes);
            grid.ItemClick += GridOnItemClick;

            if (!SettingsActivity.IsAdFreeItemPurchased())
            {
                AdMobHelper.StartAdMob(view.FindViewById<LinearLayout>(Resource.Id.layoutAdMob), Activity);
            }

            // Uses IsDataLoaded, so a feed that produced no volcanoes is reported as a read error.
            if (!IsDataLoaded)
            {
                Activity.RunOnUiThread(() => MessageBoxHelper.Show(Activity, Resources.GetString(Resource.String.ErrorReadingFeed),
                    Resources.GetString(Resource.String.Error)));
            }

            return view;
        }

        void UpdateTitle()
        {
            // For example, 12 active volcanoes give the title followed by " [12]". With zero
            // volcanoes or a null list, the plain title stays.
            Activity.Title = Resources.GetString(Resource.String.MenuVolcanoes);
            if (ActiveVolcanoesRepository.ActiveVolcanoes != null)
            {
                var count = ActiveVolcanoesRepository.ActiveVolcanoes.Count;
                if (count > 0)
                    Activity.Title += " [" + count + "]";
            }
        }

        private bool IsDataLoaded
        {
            get
            {
                return (Volcanoes?.Count ?? 0) != 0;
            }
        }

        private void GridOnItemClick(object sender, AdapterView.ItemClickEventArgs itemClickEventArgs)
        {
            // Stops taps on an empty list before any indexing.
            if ((Volcanoes?.Count ?? 0) == 0) return;
            var intent = new Intent(Activity, typeof(InfoActivity));
            // Only "Html" is passed, so InfoActivity has no URL and its button locates the volcano
            // set as SelectedVolcano.
            intent.PutExtra("Html", Volcanoes[itemClickEventArgs.Position].Description);
            InfoActivity.SelectedVolcano = Volcanoes[itemClickEventArgs.Position];
            StartActivity(intent);
        }
    }
}
