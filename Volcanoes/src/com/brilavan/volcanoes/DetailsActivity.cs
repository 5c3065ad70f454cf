/*
 * Shows the details screen for the volcano held in the static SelectedVolcano, which must be set
 * before this activity starts because OnCreate reads it at once. OnCreate fills the coordinate,
 * elevation and distance fields. It then wires the more-info, ash-alert, activity, favourite and
 * webcam buttons, hiding a button when its data is missing. Each button either opens another
 * activity, passing data through intent extras or a static field, or toggles the favourite entry
 * in the user repository and redraws itself. The running instance is published through Instance
 * once OnCreate has finished.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using BrilaVan.Utils;
using Flurry.Analytics;
using Volcanoes;
using AndroidX.Core.App;
using com.brilavan.utils;
using Android.Views;
using Android.Graphics;
using com.brilavan.volcanoes.Helpers;

namespace com.brilavan.volcanoes
{
	[Activity (Label = "Details", ParentActivity = typeof(HomeView), LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
	[MetaData ("android.support.PARENT_ACTIVITY", Value = "com.brilavan.volcanoes.HomeView")]
	public class DetailsActivity : BaseActivity
	{
		/// <summary>
		/// Set as the last step of OnCreate and exposed through Instance, so it stays null until a
		/// details screen has finished building.
		/// </summary>
		static DetailsActivity _instance;
		protected override int LayoutResource {
			get { return Resource.Layout.DetailsView; }
		}

		/// <summary>
		/// The click handlers read this again when tapped, so replacing it while the screen is open
		/// changes what those buttons act on.
		/// </summary>
		public static Volcano SelectedVolcano { get; set; }

		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			FlurryAgent.LogEvent ("Opened Details Screen");
			Title = SelectedVolcano.Name;
            
			string lastUpdate = Resources.GetString (Resource.String.VolcanoRecentlyActive);
			// Any status other than exactly "Potentially Active", including null, shows the
			// recently erupted text instead.
			if (SelectedVolcano.Status != "Potentially Active") 
				lastUpdate = Resources.GetString (Resource.String.RecentlyErupted); 

			FindViewById<TextView> (Resource.Id.txtLastUpdateStatus).Text = lastUpdate; 
			
			// The "0.####" pattern keeps up to four decimals and drops trailing zeros, so -155.28
			// shows as "-155.28", followed by the GeoAngle form in brackets.
			var latitude = SelectedVolcano.Latitude.ToString("0.####"); 
			var lat = GeoAngle.FromDouble (SelectedVolcano.Latitude).ToString (GeoAngle.CoordType.Latitude);
			FindViewById<TextView> (Resource.Id.txtLatitude).Text = latitude + " (" + lat + ")";
			
			var longitude = SelectedVolcano.Longitude.ToString("0.####"); 
			var lng = GeoAngle.FromDouble (SelectedVolcano.Longitude).ToString (GeoAngle.CoordType.Longitude);
			FindViewById<TextView> (Resource.Id.txtLongitude).Text = longitude + " (" + lng + ")";

			double elevation = 0;
			// The converted elevation only decides whether to fill the field: at zero or less the
			// field keeps its layout text, and the shown text is built by MainHelper from the raw
			// elevation.
			DistanceHelper.CurrentMeasurementUnit (MapFragment.UseNauticalMiles, SelectedVolcano.Elevation, ref elevation);
			if(elevation > 0)
				FindViewById<TextView> (Resource.Id.txtElevation).Text = MainHelper.GetLengthInCurrentMeasurementUnitsAsText (SelectedVolcano.Elevation);
			
			// The distance row is hidden both when location is off and when the converted distance
			// is not above zero.
			if (LocationHelper.IsLocationEnabled ()) {
				double distance = 0;
				DistanceHelper.CurrentMeasurementUnit (MapFragment.UseNauticalMiles, SelectedVolcano.GetDistance (), ref distance);
				// The n0 format rounds to whole units with group separators, so 1234.6 becomes
				// "1,235" in a culture that groups with commas.
				if (distance > 0)
					FindViewById<TextView> (Resource.Id.txtDistance).Text = string.Format ("{0:n0} ", distance) + " " + MainHelper.GetCurrentMeasurement ();
				else
					FindViewById<LinearLayout> (Resource.Id.LinearLayout3).Visibility = ViewStates.Gone;
			} else
				FindViewById<LinearLayout> (Resource.Id.LinearLayout3).Visibility = ViewStates.Gone;

			var moreInfo = FindViewById<Button> (Resource.Id.btnMoreInfo); 
			// The trimmed check catches whitespace-only addresses, so a Url of "  " hides the
			// button just as null or empty does.
			if (!string.IsNullOrEmpty (SelectedVolcano.Url) && !string.IsNullOrEmpty (SelectedVolcano.Url.Trim ())) {  
                moreInfo.Click += (sender, e) =>
				{
					var intent = new Intent (this, typeof(InfoActivity));
                    // The address is rewritten when the button is tapped, not when the screen
                    // opens.
                    var url = FixVolcanoUrl(SelectedVolcano);
					intent.PutExtra ("Url", url);
					StartActivity (intent);
					FlurryAgent.LogEvent ("Invoked More Info");
				};
			} else
				FindViewById<LinearLayout> (Resource.Id.btnMoreInfoLayout).Visibility = ViewStates.Gone;
			
			var ashAlert = FindViewById<Button> (Resource.Id.btnAshAlert); 
			if (SelectedVolcano.LatestVaacRecord != null) {
				ashAlert.Click += (sender, e) =>
				{
					FlurryAgent.LogEvent ("Invoked Ash Alert Button");
					// Without the ash purchase the tap only offers to buy it; the VAAC screen
					// opens once the item is owned.
					if (!SettingsActivity.IsAshItemPurchased ()) {
						// Runs when the message box closes; a true flag starts the purchase and
						// any other answer does nothing.
						Action<bool> onAgree = async flag => { if (flag) await InAppBillingHelper.BuyProductAsync (SettingsActivity.InAppPurchaseAshProductId, this); };

						var price = InAppBillingHelper.GetProductLocalizedPrice (SettingsActivity.InAppPurchaseAshProductId);
						// A known localized price is wrapped in the asktopurchase text with a
						// leading space; otherwise the null or empty price goes into the question
						// unchanged.
						if (!string.IsNullOrEmpty (price))
							price = string.Format (" " + Resources.GetString (Resource.String.asktopurchase), price);
						var title = Resources.GetString (Resource.String.makeapurchase);  
						var question = Resources.GetString (Resource.String.VAACUpgradeMessage); 


						MessageBoxHelper.Show (this, onAgree, string.Format (question, price), title, MessageBoxButton.YesNo); 
					} else {
						var intent = new Intent (this, typeof(VaacDetailsActivity)); 
						// VaacDetailsActivity reads its record from this static field, so it has
						// to be set before StartActivity.
						VaacDetailsActivity.Item = SelectedVolcano.LatestVaacRecord;
						StartActivity (intent);
					}
				};
			} else
				ashAlert.Visibility = ViewStates.Gone;
			
			// SetActivityButton fetches the activity description into SelectedVolcano.Description
			// before deciding whether its button shows.
			SetActivityButton ();

			RefreshFavButton ();
			SetupWebcamButton ();
			SupportActionBar.Title = Title;

			if (!SettingsActivity.IsAdFreeItemPurchased ())
				AdMobHelper.StartAdMob (FindViewById<LinearLayout> (Resource.Id.LinearLayout1), this);

			_instance = this;
		}

        /// <summary>
        /// Rewrites the address only when it contains "oldroot/volcanoes" and also the lowercased
        /// volcano name; a name "Etna" needs "etna" in it. The result is a fixed site root followed
        /// by that name. Any exception, such as a null Name, returns the original address, which
        /// may itself be null.
        /// </summary>
        private string FixVolcanoUrl(Volcano volcano)
        {
            var url = volcano.Url;
            try
            {
                if (url != null && url.Contains("oldroot/volcanoes"))
                {
                    var volcanoname = volcano.Name.ToLowerInvariant();
                    if (url.Contains(volcanoname))
                    {
                        url = "https://volcano.oregonstate.edu/" + volcanoname;
                    }
                }
            }
            catch (System.Exception ex)
            {
                
            }
            return url;
        }

        public static DetailsActivity Instance 
		{ 
			get { return _instance; }
		}

		/// <summary>
		/// Chooses the text, colour and click handler from whether the volcano is stored in the
		/// user repository. Removing the opposite handler before adding this one leaves a single
		/// action on the button as it toggles between the two states.
		/// </summary>
		void RefreshFavButton ()
		{
			var fav = FindViewById<Button> (Resource.Id.btnFavourite); 
			var volcanoinDb = UserRepository.GetVolcanoById (SelectedVolcano.Id);
			if (volcanoinDb != null) {
				fav.SetText (Resource.String.removefavourites);  
				fav.SetBackgroundColor (MyApplication.AppContext.Resources.GetColor (Resource.Color.productred)); 
				fav.Click -= AddToFavouritesTapped; 
				fav.Click += RemoveFromFavouritesTapped;
					
			} else {
				fav.SetText (Resource.String.addtofavourites);  
				fav.SetBackgroundColor (MyApplication.AppContext.Resources.GetColor (Resource.Color.actionenabled)); 
				fav.Click -= RemoveFromFavouritesTapped;
				fav.Click += AddToFavouritesTapped;
					
			}
		}

		void SetupWebcamButton ()
		{
			var webcamBtn = FindViewById<Button> (Resource.Id.btnWebcam); 
			// Showing the button needs both the global webcam setting and a non-empty WebCam
			// address; the click handler is attached either way.
			if (MapFragment.ShowWebcams && !string.IsNullOrEmpty (SelectedVolcano.WebCam))
				webcamBtn.Visibility = ViewStates.Visible;
			else
				webcamBtn.Visibility = ViewStates.Gone;
	 
			webcamBtn.Click += (sender, e) =>
			{
				// SelectedVolcano is static and read only when tapped, so it is checked again
				// here.
				if (SelectedVolcano == null)
					return;

				var intent = new Intent (this, typeof(InfoActivity));
				intent.PutExtra ("Url", SelectedVolcano.WebCam);
				StartActivity (intent);
				FlurryAgent.LogEvent ("Invoked Show webcam");
			};
		}



		void SetActivityButton ()
		{
			var activityDetailsBtn = FindViewById<Button> (Resource.Id.btnActivityDetails); 
			// The repository result replaces whatever description the volcano already held; null
			// or empty hides the button.
			SelectedVolcano.Description = ActiveVolcanoesRepository.GetDescriptionIfActive (SelectedVolcano);
			if (!string.IsNullOrEmpty (SelectedVolcano.Description)) {
				activityDetailsBtn.Click += (sender, e) =>
				{
					var intent = new Intent (this, typeof(InfoActivity));
					// The description goes to the info screen as HTML content under "Html", not as
					// an address, and the locate button there is hidden.
					intent.PutExtra ("Html", SelectedVolcano.Description);
					intent.PutExtra ("HideLocateButton", true);
					StartActivity (intent);
					FlurryAgent.LogEvent ("Invoked More Info");
				};
			} else
				activityDetailsBtn.Visibility = ViewStates.Gone;
		}

		/// <summary>
		/// Redrawing right after the repository change swaps the click handler, so the next tap
		/// does the opposite action.
		/// </summary>
		void RemoveFromFavouritesTapped (object sender, EventArgs e)
		{
			UserRepository.DeleteLocation (SelectedVolcano);
			RefreshFavButton ();
			FlurryAgent.LogEvent ("Removed from Favorites");
		}

		void AddToFavouritesTapped (object sender, EventArgs e)
		{
			UserRepository.AddLocation (SelectedVolcano);
			RefreshFavButton ();
			FlurryAgent.LogEvent ("Added to Favorites");
		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			MenuInflater.Inflate (Resource.Menu.MenuWithMapAndShare, menu); 
             
			return true;
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			// The up arrow and the home menu item both return to the parent screen. The home item
			// then switches the home list to item 0 and locates this volcano through the static
			// HomeView and MapFragment instances, which must already exist.
			switch (item.ItemId) {
			case Android.Resource.Id.Home:

				NavUtils.NavigateUpFromSameTask (this);
				break;
			case Resource.Id.homeMenu:  
				
				NavUtils.NavigateUpFromSameTask (this);
				HomeView.Instance.ListItemClicked (0);
				MapFragment.Instance.Locate (SelectedVolcano);
				FlurryAgent.LogEvent ("Invoked Locate feature");
				break;

			 }
			// Both handled items still reach the base handler, and its result is returned.
			return base.OnOptionsItemSelected (item);
		}
	}
}
