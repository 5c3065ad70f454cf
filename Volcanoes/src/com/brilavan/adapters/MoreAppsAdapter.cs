/*
 * Feeds a list view with one row per AppInfo. GetView inflates the MoreAppsItem row layout only
 * when no recycled view is passed in, then fills its image from the item's icon bytes and its two
 * text views with name and description. Count follows the list passed to the constructor, which is
 * held by reference, so later changes to that list show up.
 */
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using BrilaVan.Marketing;

namespace com.brilavan.adapters
{
    /// <summary>
    /// The other apps: icon, name and description.
    /// </summary>
    public class MoreAppsAdapter : BaseAdapter
    {
        protected readonly Activity context;
        protected List<AppInfo> _items;

        public MoreAppsAdapter(Activity c, List<AppInfo> items)
        {
            context = c;
            _items = items;
        }

        public override int Count
        {
            get { return _items.Count; }
        }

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
            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.MoreAppsItem, parent, false);
            }

            var item = _items[position];
            // The icon bytes are decoded into a new bitmap on every call, recycled rows included.
            view.FindViewById<ImageView>(Resource.Id.imageView1).SetImageBitmap(BitmapFactory.DecodeByteArray(item.Icon, 0, item.Icon.Length));
            view.FindViewById<TextView>(Resource.Id.textView1).Text = item.Name;
            view.FindViewById<TextView>(Resource.Id.textView2).Text = item.Description;

            return view;
        }
    }
}
