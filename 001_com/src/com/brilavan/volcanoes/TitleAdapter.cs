using System.Collections.Generic;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Volcanoes;

namespace com.brilavan.volcanoes
{
    /// <summary>
    /// Search results: volcanoes, then places (Volcano objects with ActivityType "Location").
    /// </summary>
    public class TitleAdapter : BaseAdapter
    {
        protected readonly Activity context;
        protected List<Volcano> _items;

        public TitleAdapter(Activity c, List<Volcano> items)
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
                view = context.LayoutInflater.Inflate(Resource.Layout.TitleListItem, parent, false);
            }

            var item = _items[position];

            int image;
            string subtitle;
            if (item.ActivityType == "Location")
            {
                image = Resource.Drawable.icon_listred;
                subtitle = string.Format(CultureInfo.InvariantCulture, "{0:0.0000}, {1:0.0000}", item.Latitude, item.Longitude);
            }
            else if (item.Status == "Active This Week")
            {
                image = Resource.Drawable.activo;
                subtitle = ((Context)context).Resources.GetString(Resource.String.VolcanoActivityThisWeek);
            }
            else
            {
                image = Resource.Drawable.inactivo;
                subtitle = ((Context)context).Resources.GetString(Resource.String.VolcanoActivityUnknown);
            }

            view.FindViewById<ImageView>(Resource.Id.imageView1).SetImageResource(image);
            view.FindViewById<TextView>(Resource.Id.textView1).Text = item.Name;
            view.FindViewById<TextView>(Resource.Id.textView2).Text = subtitle;

            return view;
        }
    }
}
