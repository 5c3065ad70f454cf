/*
 * Binds a list of name-and-image pairs to NameAndLogo rows. Each row shows the image from the
 * pair's resource id and the pair's name as its text.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace com.brilavan.volcanoes
{
    /// <summary>
    /// Image holds an Android drawable resource id, which GetView passes to SetImageResource.
    /// </summary>
    public class NameAndImage
    {
        public string Name { get; set; }
        public int Image { get; set; }
    }

    public class ImageAdapter : BaseAdapter
    {
        private readonly Activity context;
        private List<NameAndImage> _items;

        public ImageAdapter(Activity c, List<NameAndImage> items)
        {
            context = c;
            _items = items;
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public override Object GetItem(int position)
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
            // A recycled row is reused. Its image and text are both reset for the new position, so
            // no content from its old position remains.
            if (view == null)
            {
                //inflate the layout
                view = context.LayoutInflater.Inflate(Resource.Layout.NameAndLogo, parent, false);
            }

            var image = _items[position].Image;

            view.FindViewById<ImageView>(Resource.Id.imageView1).SetImageResource(image);
            view.FindViewById<TextView>(Resource.Id.textView1).Text = _items[position].Name;

            return view;
        }
    }
}
