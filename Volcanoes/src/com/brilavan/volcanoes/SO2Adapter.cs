/*
 * Fills SO2 list rows from a mixed list of region and record responses, choosing the layout
 * content by each item's runtime type. Region rows show the highest level, name, last report time
 * and a past-week detection flag with an arrow. Record rows show one report's time, level text and
 * detection flag, and are highlighted when they match SelectedRowPosition. Levels 0 to 3 map to
 * fixed colors and texts drawn by the nested ColorCircleDrawable, and any other level falls to a
 * default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using com.brilavan.utils;
using VolcanoService.DataContracts;
using com.brilavan.volcanoes;

namespace com.brilavan.volcanoes
{
    public class SO2Adapter : BaseAdapter
    {
        protected readonly Activity context;
        private List<object> Items;
        /// <summary>
        /// -1 highlights no row; only record rows read it, and a caller that changes it must
        /// refresh the list to see the change.
        /// </summary>
        public int SelectedRowPosition = -1;

        public SO2Adapter(Activity c, List<object> items)
        {
            context = c;
            Items = items;
        }
        public override int Count
        {
            get
            {
                return Items.Count;
            }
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
            View view = convertView;

            if (view == null)
            {
                view = context.LayoutInflater.Inflate(Resource.Layout.so2_row, parent, false);
            }

            // Two separate type checks: an item of neither type leaves a recycled view showing its
            // previous content.
            if (Items[position] is SO2RegionResponse)
            {
                SetRegionContent(view, position);
            }
            if (Items[position] is SO2RecordResponse)
            {
                SetRecordContent(view, position);
            }


            return view;
        }

        private void SetRegionContent(View view, int position)
        {
            SO2RegionResponse item = Items[position] as SO2RegionResponse;

            ImageView colorImageView = view.FindViewById<ImageView>(Resource.Id.levelImageView);
            colorImageView.Background = new ColorCircleDrawable(GetLevelColor(item.HighestLevel), colorImageView);
            view.FindViewById<TextView>(Resource.Id.nameTextView).Text = item.Name;
            // Converted to local time and shown as day, abbreviated month name, four-digit year
            // and 24-hour time; the month name follows the current culture.
            view.FindViewById<TextView>(Resource.Id.timeTextView).Text = item.LastReportDate.ToLocalTime().ToString("dd MMM yyyy HH:mm");
            view.FindViewById<TextView>(Resource.Id.detectedSO2TextView).Text = item.DetectedSO2InPastWeek ? MyApplication.AppContext.Resources.GetString(Resource.String.so2yes) : MyApplication.AppContext.Resources.GetString(Resource.String.so2no);
            // Record rows hide this arrow, so a recycled row shows it again here.
            view.FindViewById<ImageView>(Resource.Id.arrowIcon).SetImageResource(Resource.Drawable.KeyboardArrowRight);
            view.FindViewById<ImageView>(Resource.Id.arrowIcon).Visibility = ViewStates.Visible;
        }

        private void SetRecordContent(View view, int position)
        {
            SO2RecordResponse so2Record = Items[position] as SO2RecordResponse;
            LinearLayout linLayout = view.FindViewById<LinearLayout>(Resource.Id.mainLayout);
            if (SelectedRowPosition == position)
            {
                linLayout.SetBackgroundColor(Color.LightGray);
            }
            else
            {
                linLayout.SetBackgroundColor(Color.White);
            }
            ImageView colorImageView = view.FindViewById<ImageView>(Resource.Id.levelImageView);
            colorImageView.Background = new ColorCircleDrawable(GetLevelColor(so2Record.Level), colorImageView);
            // Record rows reuse the region columns: the time goes in the name field and the level
            // text in the time field.
            view.FindViewById<TextView>(Resource.Id.nameTextView).Text = so2Record.Time_UTC.ToLocalTime().ToString("dd MMM yyyy HH:mm");
            view.FindViewById<TextView>(Resource.Id.timeTextView).Text = GetLevelText(so2Record.Level);
            view.FindViewById<TextView>(Resource.Id.detectedSO2TextView).Text = so2Record.SO2Detected ? MyApplication.AppContext.Resources.GetString(Resource.String.so2yes) : MyApplication.AppContext.Resources.GetString(Resource.String.so2no);
            view.FindViewById<ImageView>(Resource.Id.arrowIcon).Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Levels 0 to 3 map to white and three fixed RGB colors; any other value, including a
        /// negative one, draws black.
        /// </summary>
        Color GetLevelColor(int level)
        {
            switch (level)
            {
                case 0:
                    return Color.White;
                case 1:
                    return Color.Rgb(225, 190, 255);
                case 2:
                    return Color.Rgb(160, 255, 45);
                case 3:
                    return Color.Rgb(255, 60, 0);
                default:
                    return Color.Black;
            }
        }

        string GetLevelText(int level)
        {
            string levelText = string.Empty;
            switch (level)
            {
                case 0:
                    levelText = MyApplication.AppContext.Resources.GetString(Resource.String.none);
                    break;
                case 1:
                    levelText = MyApplication.AppContext.Resources.GetString(Resource.String.advisory);
                    break;
                case 2:
                    levelText = MyApplication.AppContext.Resources.GetString(Resource.String.near);
                    break;
                case 3:
                    levelText = MyApplication.AppContext.Resources.GetString(Resource.String.on);
                    break;
                default:
                    levelText = MyApplication.AppContext.Resources.GetString(Resource.String.unknown);
                    break;
            }
            // Level 2 gives the alertLevel string, then ": ", then the "near" string; an unlisted
            // level uses "unknown".
            return MyApplication.AppContext.Resources.GetString(Resource.String.alertLevel) + ": " + levelText;
        }

        public class ColorCircleDrawable : Drawable
        {
            /// <summary>
            /// Paint fills the circle with the level color, while Border draws a 1-pixel black
            /// outline around it.
            /// </summary>
            private Paint Paint = new Paint(PaintFlags.AntiAlias);
            private Paint Border = new Paint(PaintFlags.AntiAlias);
            private ImageView Parent;
            /// <summary>
            /// Set in OnBoundsChange and 0 until bounds arrive.
            /// </summary>
            private int Radius;
            private int Margin;

            public ColorCircleDrawable(Color color, ImageView parent)
            {
                Parent = parent;
                Paint.Color = color;
                SetBorder();
            }

            void SetBorder()
            {
                Border.SetStyle(Paint.Style.Stroke);
                Border.Color = Color.Black;
                Border.StrokeWidth = 1;
            }

            public override int Opacity
            {
                get
                {
                    // A PixelFormat constant: the circle leaves the corners of its bounds clear.
                    return (int)Format.Translucent;
                }
            }

            public override void Draw(Canvas canvas)
            {
                // The centre moves right and down by half the parent's top padding, so a
                // PaddingTop of 10 shifts it by 5; a null parent adds 0. The fill is one pixel
                // smaller than the outline so the stroke sits on its edge.
                canvas.DrawCircle(Bounds.CenterX() + (Parent?.PaddingTop ?? 0) / 2, Bounds.CenterY() + (Parent?.PaddingTop ?? 0) / 2, Radius - 1, Paint);
                canvas.DrawCircle(Bounds.CenterX() + (Parent?.PaddingTop ?? 0) / 2, Bounds.CenterY() + (Parent?.PaddingTop ?? 0) / 2, Radius, Border);
            }

            /// <summary>
            /// Alpha and color filter apply to the fill only; the black outline is unaffected.
            /// </summary>
            public override void SetAlpha(int alpha)
            {
                Paint.Alpha = alpha;
            }

            public override void SetColorFilter(Android.Graphics.ColorFilter cf)
            {
                Paint.SetColorFilter(cf);
            }

            protected override void OnBoundsChange(Rect bounds)
            {
                base.OnBoundsChange(bounds);
                // A quarter of the smaller side, using integer division: bounds of 100 by 82 with
                // a Margin of 0 give 82 / 4 = 20.
                Radius = System.Math.Min(Bounds.Width() - Margin, Bounds.Height() - Margin) / 4;
            }
        }
    }
}
