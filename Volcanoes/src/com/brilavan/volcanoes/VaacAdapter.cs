/*
 * Lists ash advisories (VaacRecordItem) in rows of one icon and three texts. GetView fills a row
 * by position from the list it was given. The icon comes from GetImage, which maps the advisory's
 * aviation colour code to a drawable. GetImage is public and static, so it can be called without
 * an adapter.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using Volcanoes;

namespace com.brilavan.volcanoes
{
    /// <summary>
    /// Ash advisories: colour icon, volcano, VAAC and the local time received.
    /// </summary>
    public class VaacAdapter : BaseAdapter
    {
        protected readonly Activity context;
        protected List<VaacRecordItem> _items;

        public VaacAdapter(Activity c, List<VaacRecordItem> items)
        {
            context = c;
            _items = items;
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Null and 0 for every position; callers that need the advisory index their own list, as
        /// VaacListFragment does with its items.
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
            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.VolcanoListItem, parent, false);
            }

            // The position indexes the constructor's list directly, so that list must not shrink
            // while the grid shows it.
            var item = _items[position];
            view.FindViewById<ImageView>(Resource.Id.imageView1).SetImageResource(GetImage(item.AviationColorCode));
            view.FindViewById<TextView>(Resource.Id.textView1).Text = item.Volcano;
            view.FindViewById<TextView>(Resource.Id.textView2).Text = item.Vaac;
            // Received is converted to the device's time zone, then shown as day, short month
            // name, four-digit year and 24-hour time. The month name follows the current culture.
            view.FindViewById<TextView>(Resource.Id.textView3).Text = item.Received.ToLocalTime().ToString("dd MMM yyyy HH:mm");

            return view;
        }

        /// <summary>
        /// The icon of an aviation colour code; an unknown or missing code gives the unknown-colour
        /// icon.
        /// </summary>
        public static int GetImage(string aviationColorCode)
        {
            // Matching is exact and case-sensitive, so "red", a code with extra spaces, or null
            // all give the unknown-colour icon.
            switch (aviationColorCode)
            {
                case "RED":
                    return Resource.Drawable.RedIcon;
                case "ORANGE":
                    return Resource.Drawable.OrangeIcon;
                case "YELLOW":
                    return Resource.Drawable.YellowIcon;
                case "GREEN":
                    return Resource.Drawable.GreenIcon;
                case "GREY":
                    return Resource.Drawable.GreyIcon;
                case "UNASSIGNED":
                    return Resource.Drawable.UnassignedColorIcon;
                default:
                    return Resource.Drawable.UnknownColorIcon;
            }
        }
    }
}
