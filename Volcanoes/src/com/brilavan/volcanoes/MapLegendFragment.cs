/*
 * Builds a map legend dialog made of several grids, each fed its own list of label and drawable
 * pairs through an ImageAdapter. The items variable is refilled for each section. Each adapter
 * keeps the list it was given, so a later reassignment does not change it. Labels come from string
 * resources, some formatted with a number or followed by a magnitude range. The dialog closes from
 * its close button or from a tap outside it.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using com.brilavan.volcanoes;
using Flurry.Analytics;
using Volcanoes;
using Android.Content;
using Android.App;
using Android.Graphics;
using com.brilavan.utils;
using Android.Widget;
using com.brilavan.volcanoes.Helpers;

namespace com.brilavan.volcanoes
{
	public class MapLegendFragment : AndroidX.Fragment.App.DialogFragment
	{

		public MapLegendFragment ()
		{
			// RetainInstance keeps this fragment object when the activity is recreated, such as on
			// rotation.
			this.RetainInstance = true;
		}

		/// <summary>
		/// Applies the no-title style with the default theme (0) and attaches the given bundle as
		/// arguments before the fragment is shown.
		/// </summary>
		public static MapLegendFragment NewInstance (Bundle bundle)
		{
			MapLegendFragment fragment = new MapLegendFragment ();
			fragment.SetStyle (StyleNoTitle, 0);
			fragment.Arguments = bundle;
			return fragment;
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);

			// Dialog is the one the DialogFragment created before inflating this view; it is null
			// when the fragment is embedded instead of shown as a dialog.
			Dialog.SetTitle (Resources.GetString (Resource.String.MapLegendTitle)); 
			Dialog.SetCanceledOnTouchOutside (true);
			HasOptionsMenu = true;
			// Inflating with a null root ignores the layout parameters of the layout's top
			// element.
			View view = inflater.Inflate (Resource.Layout.MapLegendDialogView, null); 

			List<NameAndImage> items = new List<NameAndImage> {
				new NameAndImage { Name = Resources.GetString (Resource.String.RecentlyErupted), Image = Resource.Drawable.whitestar },
				new NameAndImage { Name = Resources.GetString (Resource.String.VolcanoRecentlyActive), Image = Resource.Drawable.greystar }
			};

			var recentActivityGridView = view.FindViewById<GridView> (Resource.Id.RecentActivityGridView);
			// The host activity is the adapter's context; each later section repeats this step of
			// building a list and handing it to one grid.
			recentActivityGridView.Adapter = new ImageAdapter (Activity, items);   

			items = new List<NameAndImage> {
				new NameAndImage { Name = Resources.GetString (Resource.String.FaAaFlow), Image = Resource.Drawable.RedLineFA },
				new NameAndImage { Name = Resources.GetString (Resource.String.Lava), Image = Resource.Drawable.BlueLine },
				new NameAndImage { Name = Resources.GetString (Resource.String.AaFlow), Image = Resource.Drawable.YellowTriangle },
				new NameAndImage { Name = Resources.GetString (Resource.String.PyroclasticFlow), Image = Resource.Drawable.OrangeLine }
			};

			var volcanicMaterialsGridView = view.FindViewById<GridView> (Resource.Id.VolcanicMaterialsGridView);
			volcanicMaterialsGridView.Adapter = new ImageAdapter (Activity, items);

			// The unknown-indication entry uses a fixed label. The other three format the
			// ActivityInTheData text with 6, 12 and 18 in turn, each with its own drawable, and
			// the 12 entry shares its drawable with the unknown entry.
			items = new List<NameAndImage> {
				new NameAndImage { Name = Resources.GetString (Resource.String.IndicationUnknown), Image = Resource.Drawable.e34c26 },
				new NameAndImage {
					Name = string.Format (Resources.GetString (Resource.String.ActivityInTheData), 6), Image = Resource.Drawable.lgred
				},
				new NameAndImage {
					Name = string.Format (Resources.GetString (Resource.String.ActivityInTheData), 12), Image = Resource.Drawable.e34c26
				}, 
				new NameAndImage {
					Name = string.Format (Resources.GetString (Resource.String.ActivityInTheData), 18), Image = Resource.Drawable.dkred2
				}
			};

			var dateGrid = view.FindViewById<GridView> (Resource.Id.DateGridView);
			dateGrid.Adapter = new ImageAdapter (Activity, items);

			items = new List<NameAndImage> {
				new NameAndImage  { 
					// Each label is the Magnitude string plus a range in whole steps, from "1.0 -
					// 1.9" up to an open-ended "8.0+", with one drawable per step.
					Name = Resources.GetString (Resource.String.Magnitude) + " 1.0 - 1.9",
					Image = Resource.Drawable.mag1blank
				}, 
				new NameAndImage  {
					Name = Resources.GetString (Resource.String.Magnitude) + " 2.0 - 2.9",
					Image = Resource.Drawable.mag2blank
				}, 
				new NameAndImage  {
					Name = Resources.GetString (Resource.String.Magnitude) + " 3.0 - 3.9",
					Image = Resource.Drawable.mag3blank
				}, 
				new NameAndImage  {
					Name = Resources.GetString (Resource.String.Magnitude) + " 4.0 - 4.9",
					Image = Resource.Drawable.mag4blank
				}, 
				new NameAndImage  {
					Name = Resources.GetString (Resource.String.Magnitude) + " 5.0 - 5.9",
					Image = Resource.Drawable.mag5blank
				}, 
				new NameAndImage  {
					Name = Resources.GetString (Resource.String.Magnitude) + " 6.0 - 6.9",
					Image = Resource.Drawable.mag6blank
				}, 
				new NameAndImage  {
					Name = Resources.GetString (Resource.String.Magnitude) + " 7.0 - 7.9",
					Image = Resource.Drawable.mag7blank
				}, 
				new NameAndImage  {
					Name = Resources.GetString (Resource.String.Magnitude) + " 8.0+",
					Image = Resource.Drawable.mag8blank
				}

			};
            
			var earthquakesGridView = view.FindViewById<GridView> (Resource.Id.EarthquakesGridView);
			earthquakesGridView.Adapter = new ImageAdapter (Activity, items);

			items = new List<NameAndImage> {
				new NameAndImage { Name = Resources.GetString (Resource.String.CinderCone), Image = Resource.Drawable.cinder },
				new NameAndImage { Name = Resources.GetString (Resource.String.FumaroleLayer), Image = Resource.Drawable.ic_ic_fume },
				new NameAndImage { Name = Resources.GetString (Resource.String.HotSpring), Image = Resource.Drawable.ic_ic_hotspring },
				new NameAndImage { Name = Resources.GetString (Resource.String.InfoLayer_Shield_Name), Image = Resource.Drawable.icon_pyroclastic },
				new NameAndImage { Name = Resources.GetString (Resource.String.InfoLayer_Lava_Name), Image = Resource.Drawable.red_chevron },
				new NameAndImage { Name = Resources.GetString (Resource.String.InfoLayer_MajorRange_Name), Image = Resource.Drawable.ic_ic_mountain },
				new NameAndImage { Name = Resources.GetString (Resource.String.InfoLayer_Ash_Name), Image = Resource.Drawable.ic_ic_cloud }
			};
             
			// Feature markers, such as cinder cones, fumaroles, hot springs and ash layers, go to
			// their own grid.
			var featureGridView = view.FindViewById<GridView> (Resource.Id.FeatureGridView);
			featureGridView.Adapter = new ImageAdapter (Activity, items);

			items = new List<NameAndImage> {
				new NameAndImage { Name = Resources.GetString (Resource.String.VolcanoColor_Red), Image = Resource.Drawable.RedIcon },
				new NameAndImage { Name = Resources.GetString (Resource.String.VolcanoColor_Unassigned), Image = Resource.Drawable.UnassignedColorIcon },
				new NameAndImage { Name = Resources.GetString (Resource.String.VolcanoColor_Green), Image = Resource.Drawable.GreenIcon },
				new NameAndImage { Name = Resources.GetString (Resource.String.VolcanoColor_Yellow), Image = Resource.Drawable.YellowIcon },
				new NameAndImage { Name = Resources.GetString (Resource.String.VolcanoColor_Orange), Image = Resource.Drawable.OrangeIcon },
				new NameAndImage { Name = Resources.GetString (Resource.String.VolcanoColor_Unknown), Image = Resource.Drawable.UnknownColorIcon },
				new NameAndImage { Name = Resources.GetString (Resource.String.VolcanoColor_Grey), Image = Resource.Drawable.GreyIcon }
			};
             
			// Seven colour icons, including unassigned, unknown and grey, each paired with its
			// colour label.
			var vaccGridView = view.FindViewById<GridView> (Resource.Id.VaccGridView);
			vaccGridView.Adapter = new ImageAdapter (Activity, items);

			items = new List<NameAndImage> {
				new NameAndImage { Name = Resources.GetString (Resource.String.Vaac), Image = Resource.Drawable.baseline_menu_24 },
				new NameAndImage { Name = Resources.GetString (Resource.String.InfoLayer_ASH_SHELF_Name), Image = Resource.Drawable.WhiteEek }
			};
             
			// The last grid pairs the Vaac label and the ash shelf layer with their icons.
			var flagGridView = view.FindViewById<GridView> (Resource.Id.FlagGridView);
			flagGridView.Adapter = new ImageAdapter (Activity, items);

			var closeButton = view.FindViewById<Button> (Resource.Id.btnClose);
			// The button dismisses the dialog; SetCanceledOnTouchOutside above gives a tap outside
			// the dialog the same effect.
			closeButton.Click += (sender, e) => {
				Dismiss ();
			};
			return view;
		}
	}
}
