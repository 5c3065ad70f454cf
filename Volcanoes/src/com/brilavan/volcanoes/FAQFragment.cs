/*
 * Holds several small UI types. One fragment shows a help page in a WebView, with an empty
 * WebViewClient so that links load inside that view. A chrome client shows load progress in its
 * parent activity's title. A second fragment has rate, feedback and social buttons; the social
 * buttons try the app URI first and fall back to the web page when that fails. The list adapter
 * reuses FavsAdapter's context and items and changes only how each row is drawn.
 */
using System;
using Android.App;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using AndroidX.Fragment.App;
using Android.Content;
using Flurry.Analytics;
using Android.Views;
using com.brilavan.utils;
using com.brilavan.volcanoes.Helpers;
using BrilaVan.Utils;
using Volcanoes;

namespace com.brilavan.volcanoes
{
	public class FAQFragment : AndroidX.Fragment.App.Fragment
	{
		const string Url = "https://help.example/faq/faq-en.html";

		public FAQFragment ()
		{
			// RetainInstance keeps this fragment object when the activity is recreated, such as on
			// rotation, instead of building a new one.
			this.RetainInstance = true; 
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);

			Activity.Title = Resources.GetString (Resource.String.FAQ);
			HasOptionsMenu = true;
			// Inflating with a null root ignores the layout parameters of the layout's top
			// element; the returned view is attached to the container afterwards.
			View view = inflater.Inflate (Resource.Layout.SimpleWebBrowserView, null);
			var webview = view.FindViewById<WebView> (Resource.Id.webView1);
			// Setting any WebViewClient makes links open inside this view rather than handing them
			// to another app.
			webview.SetWebViewClient (new AwesomeWebClient ());
			webview.Settings.JavaScriptEnabled = true;
			webview.Settings.SetSupportZoom (true);
			webview.Settings.BuiltInZoomControls = true;
			webview.Settings.LoadWithOverviewMode = true;
			webview.ScrollBarStyle = ScrollbarStyles.OutsideInset;
			webview.ScrollbarFadingEnabled = true;
			webview.VerticalScrollBarEnabled = true;
			webview.HorizontalScrollBarEnabled = true; 
			
			if (!string.IsNullOrEmpty (Url))
				webview.LoadUrl (Url);
			
			return view;
		}

		/// <summary>
		/// Adds no items, so this fragment puts nothing into the options menu even though
		/// HasOptionsMenu is set.
		/// </summary>
		public override void OnCreateOptionsMenu (IMenu menu, MenuInflater inflater)
		{
		}
			
	}

	public class AwesomeWebClient : WebViewClient
	{
	 

	}

	public class AwesomeWebChromeClient : WebChromeClient
	{
		/// <summary>
		/// The activity whose title shows the progress, and that activity's title as it was at
		/// construction, kept so it can be restored at 100%.
		/// </summary>
		Activity mParentActivity;
		string mTitle;

		public AwesomeWebChromeClient (Activity parentActivity)
		{
			mParentActivity = parentActivity;
			mTitle = parentActivity.Title;
		}

		public override void OnProgressChanged (WebView view, int newProgress)
		{
			mParentActivity.Title = string.Format ("Loading {0}%", newProgress);
			// Window progress runs from 0 to 10000, so 45% becomes 4500.
			mParentActivity.SetProgress (newProgress * 100); 

			// At 100 the saved title replaces the "Loading 100%" text written just above.
			if (newProgress == 100)
				mParentActivity.Title = mTitle;
		}

	}

	public class StayInTouchFragment : AndroidX.Fragment.App.Fragment
	{
		const string TwitterUrl = "twitter://user?screen_name=brilavan";
		const string WebTwitterUrl = "http://www.twitter.com/brilavan";
		const string FacebookUrl = "fb://page/000000000000000";
		const string WebFacebookUrl = "http://www.facebook.com/example-page";

		public StayInTouchFragment ()
		{
			this.RetainInstance = true;
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);

			Activity.Title = Resources.GetString (Resource.String.more);
			HasOptionsMenu = true; 
			View view = inflater.Inflate (Resource.Layout.StayInTouch, null);

			var rate = view.FindViewById<Button> (Resource.Id.btnRate);
			if (rate != null) {
				rate.Click += (sender, e) =>
				{
					// The market: scheme opens the store listing for this app's own package name.
					OpenUrl ("market://details?id=" + MyApplication.AppContext.PackageName, Activity);
					FlurryAgent.LogEvent ("Opened Google Play to rate");
				};
			}

			var feedback = view.FindViewById<Button> (Resource.Id.btnFeedback); 
			if (feedback != null) {
				feedback.Click += (sender, e) =>
				{
					EmailHelper.CreateFeedbackEmail (Activity);
					FlurryAgent.LogEvent ("Created Feedback Email");
				};
			}
            
			var fb = view.FindViewById<Button> (Resource.Id.btnFacebook);
			if (fb != null) {
				fb.Click += (sender, e) =>
				{
					var fbIntent = GetFacebookIntent ();
					Activity.StartActivity (fbIntent);
					FlurryAgent.LogEvent ("Like us on Facebook");
				};
			}
            
			var twitter = view.FindViewById<Button> (Resource.Id.btnTwitter); 
			if (twitter != null) {

				twitter.Click += (sender, e) =>
				{
					// If no app handles the twitter: URI, StartActivity throws and the web profile
					// opens instead; the event is logged in both cases.
					try {   
						var intent = new Intent (Intent.ActionView, Android.Net.Uri.Parse (TwitterUrl)); 
						StartActivity (intent);
					} catch (Exception ex) {
						StartActivity (new Intent (Intent.ActionView, Android.Net.Uri.Parse (WebTwitterUrl)));
					}
					FlurryAgent.LogEvent ("Follow us on Twitter");
				};
			}

			return view;
		}

		public static void OpenUrl (string url, Activity context)
		{
			// Returns without starting anything or logging when the address is null or empty.
			if (string.IsNullOrEmpty (url))
				return;

			var intent = new Intent (Intent.ActionView, Android.Net.Uri.Parse (url));
			context.StartActivity (intent);
			FlurryAgent.LogEvent ("Opened web browser");
		}

		public static Intent GetFacebookIntent ()
		{
			try {
				// GetPackageInfo throws when the Facebook app is not installed, which chooses the
				// web page over the fb: URI.
				MyApplication.AppContext.PackageManager.GetPackageInfo ("com.facebook.katana", 0);
				return new Intent (Intent.ActionView, Android.Net.Uri.Parse (FacebookUrl));
			} catch (Exception) {
				return new Intent (Intent.ActionView, Android.Net.Uri.Parse (WebFacebookUrl));
			}
		}
	}

	public class ActivityAdapter : FavsAdapter
	{
		public ActivityAdapter (Activity c, System.Collections.Generic.List<Volcano> items) : base (c, items)
		{

		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{

			View v = convertView;
			
			// Reuses the recycled row when one is given and inflates a new row only when
			// convertView is null.
			if (v == null)
				v = context.LayoutInflater.Inflate (Resource.Layout.ActivityListItem, parent, false); 
            
			Volcano item = _items [position]; 

			// Icon precedence: grey star by default, white star for "Active This Week", and a VAAC
			// record overrides both with the icon for its aviation colour code.
			var img = Resource.Drawable.greystar;
			if(item.Status == "Active This Week")
				img = Resource.Drawable.whitestar;
			if(item.LatestVaacRecord != null)
				img = VaacAdapter.GetImage(item.LatestVaacRecord.AviationColorCode);
			
			v.FindViewById<ImageView> (Resource.Id.ImageView1).SetImageResource (img);
			v.FindViewById<TextView> (Resource.Id.txtVolcanoName).Text = item.Name; 

			var details = v.FindViewById<TextView> (Resource.Id.txtRegion); 
			var activityType = item.ActivityType;
			// Only "NEW" is localized, but any non-empty type gets ", " appended. "NEW" with
			// region "Italy" gives the localized word, a comma and Italy; a null type leaves only
			// the region.
			if (!string.IsNullOrEmpty (activityType)) {
				if (activityType == "NEW")
					activityType = context.Resources.GetString (Resource.String.ActivityTypeNew);
				activityType += ", ";
			}
			details.Text = activityType + item.Region;

			var txtDistance = v.FindViewById<TextView> (Resource.Id.txtDistance);

			double distance = 0;
			DistanceHelper.CurrentMeasurementUnit (MapFragment.UseNauticalMiles, item.GetDistance (), ref distance);
			// A converted distance of zero or less shows as "0" plus the unit, and with location
			// off the text is cleared after being set.
			if (distance > 0)
				txtDistance.Text = string.Format ("{0:n0} ", distance) + " " + MainHelper.GetCurrentMeasurement (); 
			else
				txtDistance.Text = "0 " + MainHelper.GetCurrentMeasurement ();
			if (!LocationHelper.IsLocationEnabled ())
				txtDistance.Text = string.Empty;
			
			return v;
		}
	}
}
