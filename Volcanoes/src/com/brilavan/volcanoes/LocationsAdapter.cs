/*
 * List adapter for the saved locations, with a normal mode and a delete mode switched by the
 * static IsChangeState. In delete mode each row shows a delete button tagged with its position;
 * tapping it removes that location through LocationHelper.RemoveLocationAt, redraws the list and
 * raises ItemDelete.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using com.brilavan.utils;
using Volcanoes.DataContracts;
using Volcanoes.Shared.Android.Helpers;
using LocationHelper = Volcanoes.Shared.Android.Helpers.LocationHelper;

namespace com.brilavan.volcanoes
{
    public class LocationsAdapter : BaseAdapter
	{
		protected readonly Activity context;
		protected List<Location> _items;
	
		/// <summary>
		/// Static, so every adapter shares the mode; the constructor resets it to false, so a new
		/// adapter starts in normal mode.
		/// </summary>
		public static Boolean IsChangeState;

		int lastPosition =  - 1;
		public event Action ItemDelete;
		public LocationsAdapter(Activity c, List<Location> items):base()
		{
			IsChangeState = false;
			context = c;
			_items = items;
		}
		public override int Count { get  { return _items.Count; } }
		/// <summary>
		/// Rows are reached only by position; GetItem and GetItemId carry no data.
		/// </summary>
		public override Java.Lang.Object GetItem(int position) {return null;}
		public override long GetItemId(int position) {return 0;}
		public override View GetView(int position, View convertView, ViewGroup parent)
		{

			View v = convertView;
			// Rows are recycled through convertView, so both branches below set every property
			// that differs between modes.
			if (v == null)
				v = context.LayoutInflater.Inflate (Resource.Layout.LocationDetail, parent, false);
			
			var item = _items[position];

			var title =  v.FindViewById<TextView> (Resource.Id.LocationTitle);
			title.Text = item.Display;

			title.Text =  title.Text.Replace("Lon", MyApplication.AppContext.GetString(Resource.String._Lon));
			title.Text = title. Text.Replace("Lat", MyApplication.AppContext.GetString(Resource.String._Lat));

			var deleteIcon = v.FindViewById<ImageView> (Resource.Id.LocationDeleteView);
			var deleteView =  v.FindViewById<ImageView> (Resource.Id.LocationSelectedView);

			if (!IsChangeState) {	
				v.Background =  MyApplication.AppContext.Resources.GetDrawable(Resource.Drawable.row_bg_odd);
				deleteIcon.SetImageResource (Resource.Drawable.icon_listred);
				deleteIcon.Visibility = ViewStates.Visible;
				deleteView.Visibility = ViewStates.Gone;

				// Detached in normal mode so a recycled row cannot still delete.
				deleteView.Click -= DeleteView_Click;

			} else {	

				v.Background =  MyApplication.AppContext.Resources.GetDrawable(Resource.Drawable.row_bg);

				deleteIcon.Visibility = ViewStates.Gone;
				deleteView.SetImageResource (Resource.Drawable.icon_delete);

				deleteView.Visibility = ViewStates.Visible;
				// The row position goes in the Tag for the click handler to read back as an int.
				deleteView.Tag = position;					

				deleteView.Click -= DeleteView_Click;
				// Removing before adding keeps a single handler on a recycled row that is drawn
				// many times.
				deleteView.Click += DeleteView_Click;
			}

			return v;
		}
		void DeleteView_Click (object sender, EventArgs e)
		{
			var tag = (sender as View).Tag;
			if (tag == null)
				return;
			lastPosition = (int)tag;
			// The tag is used as an index into LocationHelper's list, so the rows must be in the
			// same order as that list.
			LocationHelper.RemoveLocationAt((int)tag);

			NotifyDataSetChanged ();
			if (ItemDelete != null)
				ItemDelete ();

		}
	}
}
