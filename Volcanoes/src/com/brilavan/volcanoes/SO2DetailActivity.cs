/*
 * Shows the SO2 records of the region in the static Region: a grid of records and a large image of
 * the selected one, with a menu button that plays the images in sequence. OnStart downloads the
 * records through SO2Repository behind a loading HUD, then selects the first one; each selection
 * downloads and shows that record's image. Playback walks from the last index down to 0 at
 * one-second steps and wraps around, for as long as IsPlay stays true. ShowPlayButton clears
 * IsPlay and ShowPauseButton sets it, so the menu icon and the playback loop share that flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidHUD;
using com.brilavan.utils;
using Volcanoes;
using VolcanoService.DataContracts;

using Google.Android.Material.AppBar;

namespace com.brilavan.volcanoes
{
    [Activity(Label = "SO2", ParentActivity = typeof(HomeView), LaunchMode = LaunchMode.SingleTop)]
	[MetaData("android.support.PARENT_ACTIVITY", Value="com.brilavan.volcanoes.HomeView")]
	public class SO2DetailActivity : BaseActivity
	{
		ImageView Gif;
		ProgressBar Indicator;
		GridView RecordsTable;
		IMenu Menu;
		bool IsPlay;
		protected override int LayoutResource => Resource.Layout.SO2RecordDetailView;
		public static SO2RegionResponse Region { get; set; }
		public static List<SO2RecordResponse> Items { get; set; }

		/// <summary>
		/// False when Items is null, because a null Count compared with 0 is false, and false when
		/// the list is empty.
		/// </summary>
		bool IsDataLoaded => Items?.Count > 0;

		public SO2DetailActivity()
		{
		}

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			// Without a Region the screen stays empty; OnStart makes the same check.
			if (Region == null)
				return;
			
			Title = Region.Name;

			SetContent ();

			if (!SettingsActivity.IsAdFreeItemPurchased ())
			{
				AdMobHelper.StartAdMob(FindViewById<LinearLayout> (Resource.Id.AddLayout), this);
			}
		}
		void SetContent ()
		{
			SetGifSize ();
			Indicator = FindViewById<ProgressBar> (Resource.Id.Indicator);
			Indicator.Visibility = ViewStates.Gone;
			RecordsTable = FindViewById<GridView> (Resource.Id.SO2RecordTable);
			// SetContent runs only from OnCreate, so this handler is attached once.
			RecordsTable.ItemClick += RecordsTable_ItemClick;
		}

		public override void OnConfigurationChanged (Configuration newConfig)
		{
			base.OnConfigurationChanged (newConfig);
			SetGifSize ();
		}

		protected override async void OnStart()
		{
			base.OnStart();
			if (Region == null)
				return;
			// Records are downloaded again on every start, and the first record is selected after
			// that.
			await Reload ();
			SelectRecord (0);
		}
		protected override void OnPause()
		{
			SO2ListFragment.WasBack = true;
			// Clearing IsPlay stops the playback loop at its next one-second check, and the menu
			// shows play again.
			ShowPlayButton ();
			base.OnPause();
		}
		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			Menu = menu;
			MenuInflater.Inflate (Resource.Menu.SO2RecordViewMenu, menu);
			ShowPlayButton ();
			return true;
		}
		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			// Without records there is nothing to play.
			if (item.ItemId == Resource.Id.SO2RecordsPlay && IsDataLoaded) {
				if (!IsPlay) {
					StartPlayback ();
					ShowPauseButton ();
				} else {
					ShowPlayButton ();
				}
			}
			return base.OnOptionsItemSelected (item);
		}

		async void StartPlayback()
		{
			// With 5 records and record 4 already shown, playback waits a second and goes on with
			// 3; otherwise it first jumps to 4. The caller's ShowPauseButton sets IsPlay once this
			// method yields at its first await.
			if (currentIdx == Items.Count - 1)
			{
				await Task.Delay (1000);
				SelectRecord (Items.Count - 2, true);
			} 
			else
				SelectRecord (Items.Count - 1, true);
		}
		void ShowPlayButton()
		{
			IsPlay = false;
			// Menu stays null until OnCreateOptionsMenu runs, and item 0 is taken as the play
			// button.
			var play = Menu?.GetItem(0);
			if (play == null)
				return;
			play.SetIcon (Resource.Drawable.transport_play_button);
		}
		void ShowPauseButton()
		{
			IsPlay = true;
			var play = Menu?.GetItem(0);
			if (play == null)
				return;
			play.SetIcon (Resource.Drawable.transport_pause_button);
		}

		void RecordsTable_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			ShowPlayButton ();
			SelectRecord (e.Position);
		}

		/// <summary>
		/// Starts at -1 so that the first selection of record 0 is not skipped as a repeat.
		/// </summary>
		int currentIdx = -1;
		async void SelectRecord(int pos, bool auto=false)
		{
			// Selecting the record already shown does nothing, so its image is not downloaded
			// again.
			if (currentIdx == pos)
				return;
			
			if (Items == null || pos >= Items.Count)
				return;
			
			// In playback, stepping below record 0 wraps to the last record, so playback keeps
			// looping until it is paused.
			if(pos<0 & auto)
				pos = Items.Count-1;

			currentIdx = pos;

			SelectRow (pos);
			// A manual selection stops playback.
			if (!auto)
			{
				ShowPlayButton ();
			}

			// The spinner shows while the image downloads; a failed download is only logged.
			Indicator.Visibility = ViewStates.Visible;
			byte[] imgBytes = null;
			try {
				imgBytes = await SO2Repository.GetRecordImageAsync (Items [pos].Id);
			} catch (Exception exc) {
				Console.WriteLine ("Failed to download SO2 image: " + exc.Message);
			}
			// Images that fail to download or decode leave the previous frame on screen.
			Bitmap bitmap = imgBytes == null ? null : BitmapFactory.DecodeByteArray (imgBytes, 0, imgBytes.Length);
			if (bitmap != null)
				Gif.SetImageBitmap (bitmap);
			Indicator.Visibility = ViewStates.Gone;

			if (auto && IsPlay)
			{
				await Task.Delay (1000);
				// Checked again after the delay because pause, a tap or leaving the screen may
				// have cleared IsPlay, and a playback started since may have moved on.
				if (auto && IsPlay && currentIdx == pos) {
					SelectRecord (pos - 1, true);
				}
			}
		}
		void SelectRow (int pos)
		{
			// Does nothing until Reload has set an SO2Adapter on the grid.
			var adapter = RecordsTable.Adapter as SO2Adapter;
			if (adapter != null) {
				adapter.SelectedRowPosition = pos;
				RecordsTable.InvalidateViews ();
				RecordsTable.SmoothScrollToPosition (pos);
			}
		}
		async Task Reload()
		{
			AndHUD.Shared.Show (this, Resources.GetString (Resource.String.Loading) + "...", -1, MaskType.Clear);
			await LoadData ();
			AndHUD.Shared.Dismiss (this);
			// The grid gets a new adapter only when records arrived; otherwise it keeps what it
			// showed before.
			if (IsDataLoaded) {				
				FindViewById<GridView> (Resource.Id.SO2RecordTable).Adapter = new SO2Adapter(this, Items.Cast<Object>().ToList ());
			} 
		}

		async Task LoadData()
		{			
			// A download failure is logged and clears the records of any region shown before; the
			// dialog below is shown for that case and for an empty result.
			try{ 	
				Items = await SO2Repository.GetRegionRecordsAsync(Region.Id, true);
			}
			catch(Exception exc) {
				Console.WriteLine("Failed to download SO2 records: "+exc.Message);
				Items = null;
			}			
			if (!IsDataLoaded)
			{
				// The dialog's only button just closes it.
				using (var dialog = new AlertDialog.Builder (this)) {
					dialog.SetTitle (Resources.GetString (Resource.String.errorLoadingData));
					dialog.SetMessage (Resources.GetString (Resource.String.errorLoadingSO2Data));
					dialog.SetNegativeButton (Resource.String.OK, (object sender, DialogClickEventArgs e) => {
						return;
					});
					dialog.Show ();
				}	
			}
		}
		void SetGifSize ()
		{
			// Also looks up Gif, so this must run before SelectRecord uses it. In portrait the
			// minimum height is three quarters of the screen width, divided before multiplying:
			// 1080 px gives 1080 / 4 = 270, times 3 = 810. In landscape the height is fixed at
			// half the screen height, such as 540 for 1080. Any other orientation leaves the size
			// unchanged.
			var orientation = Resources.Configuration.Orientation;
			Gif =  FindViewById<ImageView> (Resource.Id.ImageView1);
			Gif.SetBackgroundColor (Color.White);
			DisplayMetrics metrics = new DisplayMetrics ();
			WindowManager.DefaultDisplay.GetMetrics (metrics);
			if (orientation == Android.Content.Res.Orientation.Portrait) {
				Gif.SetScaleType (ImageView.ScaleType.FitCenter);
				Gif.SetMinimumHeight (metrics.WidthPixels / 4 * 3);
			} else if (orientation == Android.Content.Res.Orientation.Landscape) {
				var size = (int)(metrics.HeightPixels * 0.5);
				Gif.SetScaleType (ImageView.ScaleType.FitCenter);
				Gif.SetMinimumHeight (size);
				Gif.SetMaxHeight (size);
			}
		}
	}
}
