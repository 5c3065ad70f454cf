// Stand-in for Android.Graphics: colours, paints, a canvas that records what is drawn, bitmaps
// decoded from PNG/GIF/JPEG bytes (size only) and drawables.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.StandIn;

namespace Android.Graphics
{
    public struct Color
    {
        public byte A, R, G, B;
        public Color(int r, int g, int b, int a = 255) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public Color(int argb) : this((argb >> 16) & 255, (argb >> 8) & 255, argb & 255, (argb >> 24) & 255) { }
        public static Color White => new Color(255, 255, 255);
        public static Color Black => new Color(0, 0, 0);
        public static Color LightGray => new Color(211, 211, 211);
        public static Color Rgb(int r, int g, int b) => new Color(r, g, b);
        public static explicit operator int(Color c) => (c.A << 24) | (c.R << 16) | (c.G << 8) | c.B;
        public override string ToString() => "#" + R.ToString("x2") + G.ToString("x2") + B.ToString("x2");
    }

    [Flags] public enum PaintFlags { AntiAlias = 1 }

    public class ColorFilter : Java.Lang.Object { }

    public class Paint : Java.Lang.Object
    {
        /// <summary>
        /// The flags are ignored, so AntiAlias has no effect. Android's Paint applies them.
        /// </summary>
        public Paint(PaintFlags flags) { }
        public Color Color { get; set; }
        public int Alpha { get; set; } = 255;
        public float StrokeWidth { get; set; }
        public Style CurrentStyle { get; private set; } = Style.Fill;
        public void SetStyle(Style style) => CurrentStyle = style;
        /// <summary>
        /// The filter is only handed back. Nothing is stored or applied, unlike Android, where it
        /// changes how the paint draws.
        /// </summary>
        public ColorFilter SetColorFilter(ColorFilter filter) => filter;

        public sealed class Style : Java.Lang.Object
        {
            public static readonly Style Fill = new Style("fill");
            public static readonly Style Stroke = new Style("stroke");
            readonly string name;
            Style(string name) { this.name = name; }
            public override string ToString() => name;
        }
    }

    /// <summary>Records the shapes drawn on it.</summary>
    public class Canvas : Java.Lang.Object
    {
        internal readonly List<string> Drawn = new List<string>();
        /// <summary>
        /// Only the style and colour are recorded. The centre and radius are dropped, unlike
        /// Android's canvas, which draws the circle.
        /// </summary>
        public void DrawCircle(float cx, float cy, float radius, Paint paint) => Drawn.Add(paint.CurrentStyle + " circle " + paint.Color);
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;
        public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int CenterX() => (Left + Right) / 2;
        public int CenterY() => (Top + Bottom) / 2;
        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
    }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(string format, int width, int height, int length) { Format = format; Width = width; Height = height; Length = length; }
        public string Format { get; }
        public int Width { get; }
        public int Height { get; }
        public int Length { get; }
        public override string ToString() => "bitmap " + Format + " " + Width + "x" + Height + " (" + Length + " bytes)";
    }

    public static class BitmapFactory
    {
        /// <summary>Reads the image's size from its header; null when the bytes are not an image.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            // Nothing is decoded beyond the header. A JPEG gets width and height 0, and any input
            // under 24 bytes gives null, where Android reports the real size of any valid image.
            if (data == null || length < 24) return null;
            var d = data.Skip(offset).Take(length).ToArray();
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
                return new Bitmap("png", d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19], d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23], length);
            if (d[0] == 'G' && d[1] == 'I' && d[2] == 'F')
                return new Bitmap("gif", d[6] | d[7] << 8, d[8] | d[9] << 8, length);
            if (d[0] == 0xff && d[1] == 0xd8)
                return new Bitmap("jpeg", 0, 0, length);
            return null;
        }
    }

    /// <summary>The pixel formats a drawable's opacity is given in.</summary>
    public enum Format { Translucent = -3 }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; private set; } = new Rect(0, 0, 0, 0);
        public abstract int Opacity { get; }
        public abstract void Draw(Canvas canvas);
        public abstract void SetAlpha(int alpha);
        public abstract void SetColorFilter(ColorFilter colorFilter);
        protected virtual void OnBoundsChange(Rect bounds) { }
        public void SetBounds(int left, int top, int right, int bottom) { Bounds = new Rect(left, top, right, bottom); OnBoundsChange(Bounds); }

        /// <summary>What the device shows: a custom drawable is drawn on a recording canvas.</summary>
        public override string ToString()
        {
            // Unlike Android, whose Drawable has no such ToString, each call draws the drawable
            // and leaves its bounds at 0, 0, 48, 48.
            SetBounds(0, 0, 48, 48);
            var canvas = new Canvas();
            Draw(canvas);
            return string.Join(", ", canvas.Drawn);
        }
    }

    internal sealed class ResourceDrawable : Drawable
    {
        readonly int id;
        public ResourceDrawable(int id) { this.id = id; }
        public override int Opacity => 0;
        public override void Draw(Canvas canvas) { }
        public override void SetAlpha(int alpha) { }
        public override void SetColorFilter(ColorFilter colorFilter) { }
        public override string ToString() => "@" + Host.Res.TypeOf(id) + "/" + Host.Res.Name(id);
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; }
        public override int Opacity => 0;
        public override void Draw(Canvas canvas) { }
        public override void SetAlpha(int alpha) { }
        public override void SetColorFilter(ColorFilter colorFilter) { }
        public override string ToString() => "color " + Color;
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
        public override int Opacity => 0;
        public override void Draw(Canvas canvas) { }
        public override void SetAlpha(int alpha) { }
        public override void SetColorFilter(ColorFilter colorFilter) { }
        public override string ToString() => Bitmap?.ToString() ?? "(no bitmap)";
    }
}
