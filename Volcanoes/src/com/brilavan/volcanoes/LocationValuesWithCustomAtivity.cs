/*
 * Lets the user pick one value for a location's alert level, alert sound or distance from a grid,
 * and for distance also type a custom number. Callers set the static CurrentType, Item and
 * CurrentTitle before starting it; OnCreate reads them once, and SetContent chooses the list by
 * CurrentType. LocationEditDetailAdapter is given Item as CurrentLocation, and the custom distance
 * field converts what is typed into kilometres and writes it straight into Item.Distance. Settings
 * are saved in OnPause and, for a custom distance, after every change to the field.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using System;
using System.Linq;
using BrilaVan.Utils;
using com.brilavan.utils;
using com.brilavan.volcanoes.Helpers;
using Volcanoes.DataContracts;
using Volcanoes.Shared.Android;
using Volcanoes.Shared.Android.Helpers;
using LocationHelper = Volcanoes.Shared.Android.Helpers.LocationHelper;
using Volcanoes.Shared.iOS;


using Google.Android.Material.AppBar;
using Android.Content.PM;
using Android.Views;

namespace com.brilavan.volcanoes
{	
	[Activity (Label = "ValuesWithCustom", WindowSoftInputMode=SoftInput.StateHidden, ParentActivity=typeof(LocationEditAtivity), LaunchMode=LaunchMode.SingleTop)]
	[MetaData ("android.support.PARENT_ACTIVITY", Value="com.brilavan.volcanoes.HomeView")]
	public class LocationValuesWithCustomAtivity : BaseActivity
	{
		/// <summary>
		/// Set at the end of OnCreate to the most recently created activity; nothing in this class
		/// clears it.
		/// </summary>
		public static LocationValuesWithCustomAtivity Instance;

		protected override int LayoutResource
		{
			get
			{
				return Resource.Layout.LocationsCustomValues;
			}
		}

		/// <summary>
		/// These statics keep the last caller's values until the next caller overwrites them.
		/// </summary>
		public static PresetType CurrentType { get; set; }

		public static Location Item{ get; set; }

		public static string CurrentTitle{ get; set; }

		protected override void OnCreate(Bundle savedInstanceState)
		{			
			base.OnCreate(savedInstanceState);

			Title = CurrentTitle;

			SetContent ();

			Instance = this;

		}
		private void SetContent()
		{
			// None, the enum's default value, shows no list and leaves the layout as inflated.
			switch (CurrentType) { 
			case PresetType.LocationAlertLevel:
				SetLocationAlertLevels ();
				break;
			case PresetType.LocationSound:
				SetLocationSounds ();
				break;
			case PresetType.LocationDistance:
				SetLocationDistances ();
				break;
			default:
				return;
			}
		}
			
		protected override void OnPause()
		{			
			LocationHelper.SaveLocationsToSettings ();
			base.OnPause();
		}


		private void SetLocationAlertLevels()
		{

			// The custom value field only applies to distances, so the alert level and sound modes
			// hide it.
			FindViewById<LinearLayout> (Resource.Id.DistanceCustomValueLayout).Visibility = ViewStates.Gone;

			FindViewById<TextView> (Resource.Id.CurrentItemTitle).Text =  MyApplication.AppContext.GetString(Resource.String.ShowAlertLevelTitle);

			GridView grid =  FindViewById<GridView> (Resource.Id.CurrentItemGrid);

			var adapter = new LocationEditDetailAdapter (this, AlertLevelHelper.AlertLevels.Cast<object>().ToList(), CurrentType)
			{
				CurrentLocation = Item
			};
			grid.Adapter = adapter;
		}
		private void SetLocationSounds()
		{

			FindViewById<LinearLayout> (Resource.Id.DistanceCustomValueLayout).Visibility = ViewStates.Gone;
			FindViewById<TextView> (Resource.Id.CurrentItemTitle).Text =  MyApplication.AppContext.GetString(Resource.String.ShowAlertSoundsTitle);

			GridView grid =  FindViewById<GridView> (Resource.Id.CurrentItemGrid);

			var adapter = new LocationEditDetailAdapter (this, AlertSoundHelper.AlertSounds.Cast<object>().ToList(), CurrentType)
			{
				CurrentLocation = Item
			};
			grid.Adapter = adapter;
		}
		private void SetLocationDistances()
		{

			FindViewById<TextView> (Resource.Id.CurrentItemTitle).Text =  MyApplication.AppContext.GetString(Resource.String.ShowAlertDistanceTitle);

			var useNauticalMiles = MapFragment.UseNauticalMiles;
			double distanceInCurrentUnit = 0;
			// distanceInCurrentUnit receives Item.Distance in the current display unit and fills the
			// custom field below when the stored value matches no preset.
			DistanceHelper.CurrentMeasurementUnit (useNauticalMiles, Item.Distance, ref distanceInCurrentUnit);
			FindViewById<TextView> (Resource.Id.DistanceCustomValueHeader).Text =  MyApplication.AppContext.GetString(Resource.String.ShowCustomValueTitle) + " (" + MainHelper.GetCurrentMeasurement() + ")";
			EditText customEditText = FindViewById<EditText> (Resource.Id.DistanceCustomValueText);

			GridView grid =  FindViewById<GridView> (Resource.Id.CurrentItemGrid);
			var adapter = new LocationEditDetailAdapter (this, DistanceHelper.Distances (useNauticalMiles).Cast<object>().ToList(), CurrentType);
			// Picking a preset clears the custom field; the TextChanged handler below returns
			// early on empty text, so clearing does not overwrite the picked distance.
			adapter.EnumValueSelected += delegate {
				customEditText.Text = String.Empty;
			};
			adapter.CurrentLocation = Item;
			grid.Adapter = adapter;

			// Item.Distance counts as custom when it equals none of the preset values returned for
			// the current unit.
			bool isCustomValue = true;
			foreach (var itm in DistanceHelper.Distances(useNauticalMiles))
			{
				if(itm == Item.Distance)
				{
					isCustomValue = false;
				}	
			}

			// Math.Round drops the fraction for display, so a value of 12.6 in the current unit
			// shows as "13".
			if(isCustomValue)
			customEditText.Text = Math.Round(distanceInCurrentUnit).ToString ();
				
			// Signed and decimal flags let the user type values like "-3" or "2.5".
			customEditText.InputType = Android.Text.InputTypes.ClassNumber| Android.Text.InputTypes.NumberFlagSigned| Android.Text.InputTypes.NumberFlagDecimal;

			customEditText.TextChanged += (sender, e) => {

				if(customEditText.Text == String.Empty)
					return;
				
				// Text that is no number, such as a lone "-", keeps the -1 sentinel; decimals such
				// as "2.5" are read with a dot, as the number field types them.
				double newVal;
				if (!Double.TryParse(FindViewById<EditText> (Resource.Id.DistanceCustomValueText).Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out newVal))
					newVal = -1;

				// A parsed value is converted to kilometres and rounded to an int; Math.Round
				// rounds halves to even, so 2.5 km is stored as 2 and 3.5 km as 4.
				if(newVal!=-1){
					Item.Distance = (int)(Math.Round(DistanceHelper.DistanceInKmFromCurrentMeasurementUnits(useNauticalMiles, newVal)));
				}
				// These steps run even when the text did not parse: the grid is redrawn in custom
				// mode and the settings are saved.
				LocationEditDetailAdapter.IsCustomValue = true;
				LocationHelper.SetChanges();
				grid.InvalidateViews ();
				LocationHelper.SaveLocationsToSettings();
			};
		}
		public enum PresetType{
			None,
			LocationSound,
			LocationAlertLevel,
			LocationDistance
		}
	}
}
