/*
 * Shows a web page, given by URL or as an HTML string, in a WebView with one action-bar button
 * whose meaning depends on the start extras. OnCreate reads the "Url", "Html" and
 * "HideLocateButton" extras, then sets up and loads the WebView. When HideLocateButton is false,
 * the menu shows the button. If a URL was given, the button opens it in the browser; otherwise it
 * goes back up and locates the static SelectedVolcano on the map.
 */
using System;
using System.Text;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using Android.App;
using com.brilavan.utils;
using Volcanoes;

namespace com.brilavan.volcanoes
{
    [Activity(Label = "@string/info", ParentActivity = typeof(DetailsActivity))]
    [MetaData("android.support.PARENT_ACTIVITY", Value = "com.brilavan.volcanoes.DetailsActivity")]
    public class InfoActivity : BaseActivity
    {
        /// <summary>
        /// Read from the "HideLocateButton" extra. When true, no menu is inflated, so neither the
        /// locate nor the browser action is offered.
        /// </summary>
        bool hideLocateButton;

        public InfoActivity()
        {
        }

        protected override int LayoutResource => Resource.Layout.InfoDetails;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            // Missing extras become empty strings, so later checks only need IsNullOrEmpty.
            Url = Intent.GetStringExtra("Url") ?? string.Empty;
            Html = Intent.GetStringExtra("Html") ?? string.Empty;
            hideLocateButton = Intent.GetBooleanExtra("HideLocateButton", false);

            InitWebView();
            SupportActionBar.Title = Title;

            if (!SettingsActivity.IsAdFreeItemPurchased())
            {
                AdMobHelper.StartAdMob(FindViewById<LinearLayout>(Resource.Id.linearLayoutAdMob), this);
            }
        }

        void InitWebView()
        {
            var webView = FindViewById<Android.Webkit.WebView>(Resource.Id.webView1);
            // The software layer type renders this view without hardware acceleration.
            webView.SetLayerType(LayerType.Software, null);
            webView.SetWebViewClient(new AwesomeWebClient());
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.SetSupportZoom(true);
            webView.Settings.BuiltInZoomControls = true;
            webView.Settings.LoadWithOverviewMode = true;

            #pragma warning disable 618
            webView.ScrollBarStyle = ScrollbarStyles.OutsideOverlay;
            webView.ScrollbarFadingEnabled = true;
            webView.VerticalScrollBarEnabled = true;
            webView.HorizontalScrollBarEnabled = true;
            #pragma warning restore 618

            if (!string.IsNullOrEmpty(Url))
            {
                //wide viewport 
                webView.Settings.UseWideViewPort = true;
                webView.LoadUrl(Url);
            }
            // If both extras are set, the HTML load is issued after the URL load.
            if (!string.IsNullOrEmpty(Html))
            {
                webView.LoadData(Html, "text/html", System.Text.Encoding.ASCII.ToString());
            }
        }

        void LocateButtonClick()
        {
            // Goes up to DetailsActivity, as set in the ParentActivity attribute. It then selects
            // the first home list item and has the map locate the volcano.
            NavUtils.NavigateUpFromSameTask(this);
            HomeView.Instance.ListItemClicked(0);
            MapFragment.Instance.Locate(SelectedVolcano);
            Flurry.Analytics.FlurryAgent.LogEvent("Invoked Locate feature");
        }

        /// <summary>
        /// Set by callers such as ListFragment before this activity starts, and read only by the
        /// locate action.
        /// </summary>
        public static Volcano SelectedVolcano { get; set; }

        void BrowserButtonClick()
        {
            var uri = Android.Net.Uri.Parse(Url);
            var intent = new Intent(Intent.ActionView, uri);
            StartActivity(intent);

            Flurry.Analytics.FlurryAgent.LogEvent("Opened web browser");
        }

        private string Url { get; set; }
        private string Html { get; set; }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            // The first menu item gets the browser label only when a URL exists, which matches the
            // branch taken in OnOptionsItemSelected.
            if (!hideLocateButton && !string.IsNullOrEmpty(Url))
            {
                menu.GetItem(0).SetTitle(Resources.GetString(Resource.String.ViewInBrowser));
            }
            return base.OnPrepareOptionsMenu(menu);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (!hideLocateButton)
            {
                MenuInflater.Inflate(Resource.Menu.InfoMenu, menu);
            }
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_custom_button)
            {
                // With no URL the button acts as Locate, for example when ListFragment starts this
                // screen with only "Html".
                if (string.IsNullOrEmpty(Url))
                {
                    LocateButtonClick();
                }
                else
                {
                    BrowserButtonClick();
                }
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
