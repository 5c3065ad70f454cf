/*
 * Shows and edits one alert location held in the static Location property, which must be set
 * before this activity starts; while it is null the screen fills nothing and saves nothing.
 * OnCreate and OnResume fill the form through SetContent, which swaps English words in helper-made
 * texts for localized strings. The ash alert checkbox saves as soon as it changes, while the typed
 * name is written back and saved in OnPause. Tapping the alert level, sound or distance row hands
 * this same Location object to LocationValuesWithCustomAtivity through its static properties and
 * starts it, and the values chosen there show here when this screen resumes.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using System;
using BrilaVan.Utils;
using com.brilavan.utils;
using com.brilavan.volcanoes.Helpers;
using Volcanoes.Shared.Android;
using Volcanoes.Shared.Android.Helpers;
using LocationHelper = Volcanoes.Shared.Android.Helpers.LocationHelper;
using Volcanoes.Shared.iOS;
using Volcanoes.DataContracts;
using Android.Text;

using Google.Android.Material.AppBar;
using Android.Content.PM;
using Android.Views;
using Android.Content;

namespace com.brilavan.volcanoes
{
	[Activity (Label = "LocationEdit", ParentActivity=typeof(HomeView), LaunchMode=LaunchMode.SingleTop)]
	[MetaData ("android.support.PARENT_ACTIVITY", Value="com.brilavan.volcanoes.HomeView")]
	public class LocationEditAtivity : BaseActivity
	{
		protected override int LayoutResource
		{
			get
			{
				return Resource.Layout.LocationEdit;
			}
		}
		/// <summary>
		/// Static, so it is shared by every instance of the activity and outlives it; the picker
		/// screen receives this same object and edits it in place.
		/// </summary>
		public static Location Location { get; set; }

		protected override void OnCreate(Bundle savedInstanceState)
		{			
			base.OnCreate(savedInstanceState);

			// Without a Location the title, texts and handlers are never set up.
			if(Location == null)
				return;

			Title = this.Resources.GetString (Resource.String.AlertSoundLabel_Alert);

			SetContent ();

		}
		private void SetContent()
		{
			// Every occurrence of "Lon" and "Lat" anywhere in the text is replaced by plain
			// substring replacement, not just whole words; a null text stays null and leaves the
			// field empty.
			string locationText = Location.LocationText;
			if (locationText != null)
			{
				locationText = locationText.Replace("Lon", MyApplication.AppContext.GetString(Resource.String._Lon));
				locationText = locationText.Replace("Lat", MyApplication.AppContext.GetString(Resource.String._Lat));
			}
			FindViewById<TextView> (Resource.Id.LocationEditText).Text = locationText;
			FindViewById<TextView> (Resource.Id.NameEditText).Text = Location.Name;
			// Assigning InputType replaces whatever input type the layout gave the name field,
			// leaving only the no-suggestions flag.
			FindViewById<TextView> (Resource.Id.NameEditText).InputType = InputTypes.TextFlagNoSuggestions;
			// SetContent runs again on every resume, so the handlers of the last run are taken off
			// before they are attached again.
			FindViewById<CheckBox>(Resource.Id.AshAlertCheck).CheckedChange -= LocationEditAtivity_CheckedChange;
			// Checked is set while the handler is detached, so showing the stored value does not
			// run LocationEditAtivity_CheckedChange and save again.
			FindViewById<CheckBox>(Resource.Id.AshAlertCheck).Checked = Location.AshAlert;
			FindViewById<CheckBox>(Resource.Id.AshAlertCheck).CheckedChange += LocationEditAtivity_CheckedChange;
			FindViewById<LinearLayout> (Resource.Id.AlerLevelLayout).Click -= AlerLevelLayout_Click;
			FindViewById<LinearLayout> (Resource.Id.AlerLevelLayout).Click += AlerLevelLayout_Click;
			FindViewById<LinearLayout> (Resource.Id.AlerSoundLayout).Click -= AlerSoundLayout_Click;
			FindViewById<LinearLayout> (Resource.Id.AlerSoundLayout).Click += AlerSoundLayout_Click;
			FindViewById<LinearLayout> (Resource.Id.DistanceLayout).Click -= DistanceLayout_Click;
			FindViewById<LinearLayout> (Resource.Id.DistanceLayout).Click += DistanceLayout_Click;


			// The English phrases in the helper's text are mapped to localized strings; a phrase
			// missing from this list stays in English, and a null text leaves the label empty.
			var alertLevelText =  AlertLevelHelper.AlertLevelText (Location.AlertLevel);
			if (alertLevelText != null)
			{
				alertLevelText = alertLevelText.Replace("Red only", MyApplication.AppContext.GetString(Resource.String.AlertLabel_RedOnly));
				alertLevelText = alertLevelText.Replace("Orange and above", MyApplication.AppContext.GetString(Resource.String.AlertLabel_OrangeOnly));
				alertLevelText = alertLevelText.Replace("Yellow and above", MyApplication.AppContext.GetString(Resource.String.AlertLabel_YellowOnly));
				alertLevelText = alertLevelText.Replace("All Alerts", MyApplication.AppContext.GetString(Resource.String.AlertLabel_AllAlerts));
				alertLevelText = alertLevelText.Replace("No Alerts", MyApplication.AppContext.GetString(Resource.String.AlertLabel_NoAlerts));
			}
			FindViewById<TextView> (Resource.Id.AlerLevelValueLabel).Text = alertLevelText;

			// Each Replace works on the result of the one before it, so a localized string that
			// contains a later English word such as "Alert" or "Beep" would be replaced again.
			var alertSoundText =  AlertSoundHelper.AlertSoundByFilename (Location.Sound);
			if (alertSoundText != null)
			{
				alertSoundText = alertSoundText.Replace("None", MyApplication.AppContext.GetString(Resource.String.AlertSoundLabel_None));
				alertSoundText = alertSoundText.Replace("Vibration", MyApplication.AppContext.GetString(Resource.String.AlertSoundLabel_Vibration));
				alertSoundText = alertSoundText.Replace("Tri-tone", MyApplication.AppContext.GetString(Resource.String.AlertSoundLabel_Tritone));
				alertSoundText = alertSoundText.Replace("Siren", MyApplication.AppContext.GetString(Resource.String.AlertSoundLabel_Siren));
				alertSoundText = alertSoundText.Replace("Alert", MyApplication.AppContext.GetString(Resource.String.AlertSoundLabel_Alert));
				alertSoundText = alertSoundText.Replace("Beep", MyApplication.AppContext.GetString(Resource.String.AlertSoundLabel_Beep));
				alertSoundText = alertSoundText.Replace("Emergency", MyApplication.AppContext.GetString(Resource.String.AlertSoundLabel_Emergency));
			}
			FindViewById<TextView> (Resource.Id.AlerSoundValueLabel).Text = alertSoundText;

			// The distance text is built from the stored Distance, the unit choice in
			// MapFragment.UseNauticalMiles and a suffix made of a space and the localized _From
			// string.
			var distanceText = DistanceHelper.DistanceText (Location.Distance, MapFragment.UseNauticalMiles, " " + MyApplication.AppContext.GetString(Resource.String._From));
			if (distanceText != null)
			{
				distanceText = distanceText.Replace("km", MyApplication.AppContext.GetString(Resource.String._km));
				distanceText = distanceText.Replace("nmi", MyApplication.AppContext.GetString(Resource.String._nmi));
				// "mi" would also match inside "nmi" or its localized string, so it is only replaced
				// when the text is not in nautical miles.
				if (!MapFragment.UseNauticalMiles)
					distanceText = distanceText.Replace("mi", MyApplication.AppContext.GetString(Resource.String._mi));
			}
			FindViewById<TextView> (Resource.Id.DistanceValueLabel).Text = distanceText;
		}

		/// <summary>
		/// SetContent runs again on every resume to show values changed in the picker screen; like
		/// OnCreate, it does nothing without a Location.
		/// </summary>
		protected override void OnResume()
		{			
			if (Location != null)
				SetContent ();
			base.OnResume();
		}

		protected override void OnPause()
		{
			// The name is only saved and synced on pause; nothing stores it while it is being typed.
			if (Location != null)
			{
				Location.Name = FindViewById<TextView> (Resource.Id.NameEditText).Text;
				// SetChanges comes before SaveLocationsToSettings here, as in the checkbox
				// handler.
				LocationHelper.SetChanges ();
				LocationHelper.SaveLocationsToSettings ();
			}
			base.OnPause();
		}


		/// <summary>
		/// Runs only on a user change, because SetContent detaches this handler while it sets
		/// Checked; unlike the name, the flag is saved at once.
		/// </summary>
		private void LocationEditAtivity_CheckedChange (object sender, CompoundButton.CheckedChangeEventArgs e)
		{			
			Location.AshAlert = e.IsChecked;
			LocationHelper.SetChanges ();			
			LocationHelper.SaveLocationsToSettings();	
		}

		/// <summary>
		/// The three row handlers differ only in PresetType and title. The static properties must
		/// be set before StartActivity, because the picker reads them in its OnCreate; Item gets
		/// the same Location reference, so edits made there need no copying back.
		/// </summary>
		void AlerLevelLayout_Click (object sender, EventArgs e)
		{
			Intent intent = new Intent (this, typeof(LocationValuesWithCustomAtivity));
			LocationValuesWithCustomAtivity.CurrentType = LocationValuesWithCustomAtivity.PresetType.LocationAlertLevel;
			LocationValuesWithCustomAtivity.Item = Location;
			LocationValuesWithCustomAtivity.CurrentTitle = MyApplication.AppContext.GetString(Resource.String.AlertSameTitle);
			this.StartActivity (intent);		
		}

		void AlerSoundLayout_Click (object sender, EventArgs e)
		{
			Intent intent = new Intent (this, typeof(LocationValuesWithCustomAtivity));
			LocationValuesWithCustomAtivity.CurrentType = LocationValuesWithCustomAtivity.PresetType.LocationSound;
			LocationValuesWithCustomAtivity.Item = Location;
			LocationValuesWithCustomAtivity.CurrentTitle = MyApplication.AppContext.GetString(Resource.String.AlertSoundTitle);
			this.StartActivity (intent);			
		}

		void DistanceLayout_Click (object sender, EventArgs e)
		{
			Intent intent = new Intent (this, typeof(LocationValuesWithCustomAtivity));
			LocationValuesWithCustomAtivity.CurrentType = LocationValuesWithCustomAtivity.PresetType.LocationDistance;
			LocationValuesWithCustomAtivity.Item = Location;
			LocationValuesWithCustomAtivity.CurrentTitle = MyApplication.AppContext.GetString(Resource.String.AlertDistanceTitle);
			this.StartActivity (intent);
		}
	}
}
