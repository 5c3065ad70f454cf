/*
 * Shows each Location found for a new place as a row with the place icon, its Display text as the
 * title and its LocationText as the subtitle.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using Volcanoes.DataContracts;

namespace com.brilavan.volcanoes
{
    /// <summary>
    /// Places found for a new location: name and coordinates.
    /// </summary>
    public class TitleLocationAdapter : BaseAdapter
    {
        protected readonly Activity context;
        protected List<Location> _items;

        public TitleLocationAdapter(Activity c, List<Location> items)
        {
            context = c;
            _items = items;
        }

        /// <summary>
        /// The adapter keeps the caller's list itself, not a copy, so Count reflects whatever that
        /// list holds now.
        /// </summary>
        public override int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// GetItem and GetItemId give null and 0 for every row, so callers must take the chosen
        /// place from their own list by position.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            // A row is inflated only when none is recycled; both texts are set every time, so
            // nothing from an earlier place remains.
            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.TitleListItem, parent, false);
            }

            var item = _items[position];
            view.FindViewById<ImageView>(Resource.Id.imageView1).SetImageResource(Resource.Drawable.icon_listred);
            view.FindViewById<TextView>(Resource.Id.textView1).Text = item.Display;
            view.FindViewById<TextView>(Resource.Id.textView2).Text = item.LocationText;

            return view;
        }
    }
}
