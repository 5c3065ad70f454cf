/*
 * Fills each search-result row from the list and activity held by the FavsAdapter base, picking
 * icon and subtitle in one of three cases: a place shows its coordinates, a volcano with a current
 * activity description shows the active icon and text, and any other volcano shows the inactive
 * ones.
 */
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
    public class TitleAdapter : FavsAdapter
    {
        public TitleAdapter(Activity c, List<Volcano> items) : base(c, items)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            // A recycled row is refilled in place, so every branch below sets all three fields;
            // otherwise values from an earlier row would stay visible.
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
                // Latitude 19.4 and longitude -155.28 give "19.4000, -155.2800"; InvariantCulture
                // keeps the dot as the decimal mark in every locale, so the comma only separates
                // the pair.
                subtitle = string.Format(CultureInfo.InvariantCulture, "{0:0.0000}, {1:0.0000}", item.Latitude, item.Longitude);
            }
            else if (!string.IsNullOrEmpty(ActiveVolcanoesRepository.GetDescriptionIfActive(item)))
            {
                // A non-empty description from ActiveVolcanoesRepository means active this week;
                // null or empty falls through to the unknown case.
                image = Resource.Drawable.activo;
                subtitle = context.Resources.GetString(Resource.String.VolcanoActivityThisWeek);
            }
            else
            {
                image = Resource.Drawable.inactivo;
                subtitle = context.Resources.GetString(Resource.String.VolcanoActivityUnknown);
            }

            view.FindViewById<ImageView>(Resource.Id.imageView1).SetImageResource(image);
            view.FindViewById<TextView>(Resource.Id.textView1).Text = item.Name;
            view.FindViewById<TextView>(Resource.Id.textView2).Text = subtitle;

            return view;
        }
    }
}
