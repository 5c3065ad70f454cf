// Stand-in for Android.Views, Android.Widget, Android.Webkit and Android.Views.InputMethods: a view
// tree built from the app's layout XML, menus from its menu XML, events that reach the app's
// handlers, and grids that draw their rows through their adapters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.StandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum LayerType { None = 0, Software = 1, Hardware = 2 }
    public enum ScrollbarStyles { InsideOverlay = 0, InsideInset = 16777216, OutsideOverlay = 33554432, OutsideInset = 50331648 }
    [Flags] public enum GravityFlags { Start = 8388611, End = 8388613 }
    [Flags] public enum SoftInput { StateHidden = 2 }
    [Flags] public enum MotionEventActions { Down = 0, Up = 1, Mask = 255 }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action) { Action = action; }
        public MotionEventActions Action { get; }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public Android.Graphics.Drawables.Drawable Background { get; set; }
        public int PaddingTop => 0;
        public ScrollbarStyles ScrollBarStyle { get; set; }
        public bool ScrollbarFadingEnabled { get; set; }
        public bool VerticalScrollBarEnabled { get; set; }
        public bool HorizontalScrollBarEnabled { get; set; }
        public Android.OS.IBinder WindowToken { get; } = new Android.OS.WindowToken();
        public ViewGroup Parent { get; internal set; }

        public event EventHandler Click;
        public event EventHandler<TouchEventArgs> Touch;

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public void SetBackgroundColor(Android.Graphics.Color color) => Background = new Android.Graphics.Drawables.ColorDrawable(color);
        /// <summary>
        /// Does nothing in this stub, unlike Android, which switches the view to the given layer
        /// type.
        /// </summary>
        public void SetLayerType(LayerType layerType, Android.Graphics.Paint paint) { }
        /// <summary>
        /// Always reports success here, unlike Android, which returns false when the view cannot
        /// take focus.
        /// </summary>
        public bool RequestFocus() => true;

        public virtual View FindViewById(int id) => id != 0 && Id == id ? this : null;
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public bool HasTouchHandlers => Touch != null;
        public void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

        internal void PerformTouch()
        {
            Touch?.Invoke(this, new TouchEventArgs(false, new MotionEvent(MotionEventActions.Down)));
            Touch?.Invoke(this, new TouchEventArgs(false, new MotionEvent(MotionEventActions.Up)));
        }

        internal virtual IEnumerable<View> Children => Enumerable.Empty<View>();
        internal virtual string Describe() => "";
        internal virtual void ApplyXml(XElement element) { }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }

        public void AddView(View child) { child.Parent = this; children.Add(child); }
        /// <summary>
        /// Clears only the list here; each removed child keeps its Parent, unlike Android, which
        /// detaches removed children so their parent becomes null.
        /// </summary>
        public void RemoveAllViews() => children.Clear();
        internal override IEnumerable<View> Children => children.ToList();

        public override View FindViewById(int id)
        {
            if (id != 0 && Id == id) return this;
            foreach (var c in children)
            {
                var v = c.FindViewById(id);
                if (v != null) return v;
            }
            return null;
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
        bool IsVisible { get; }
        View ActionView { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetTitle(int titleRes);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetIcon(int iconRes);
        bool CollapseActionView();
        bool ExpandActionView();
    }

    public interface IMenu
    {
        IMenuItem GetItem(int index);
        IMenuItem FindItem(int id);
    }

    public sealed class MenuItem : Java.Lang.Object, IMenuItem
    {
        public int ItemId { get; internal set; }
        public string Title { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public int Icon { get; private set; }
        public View ActionView { get; internal set; }
        internal AndroidX.Core.View.MenuItemCompat.IOnActionExpandListener ExpandListener;
        internal bool Expanded;

        public IMenuItem SetTitle(string title) { Title = title; return this; }
        public IMenuItem SetTitle(int titleRes) { Title = Host.Res.GetString(titleRes); return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetIcon(int iconRes) { Icon = iconRes; return this; }

        public bool ExpandActionView()
        {
            if (Expanded) return true;
            Expanded = ExpandListener?.OnMenuItemActionExpand(this) ?? true;
            return Expanded;
        }

        public bool CollapseActionView()
        {
            if (!Expanded) return false;
            Expanded = false;
            ExpandListener?.OnMenuItemActionCollapse(this);
            return true;
        }
    }

    public sealed class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();
        public IMenuItem GetItem(int index) => Items[index];
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);

        internal static void Inflate(int menuRes, Menu menu, Context context)
        {
            foreach (var e in Host.Res.Xml(menuRes, "menu").Descendants("item"))
            {
                var item = new MenuItem { ItemId = Host.Res.Ref((string)e.Attribute(Host.AndroidNs + "id") ?? "") };
                item.SetTitle(Host.Res.Text((string)e.Attribute(Host.AndroidNs + "title")));
                if ((string)e.Attribute(Host.AndroidNs + "visible") == "false") item.SetVisible(false);
                var icon = (string)e.Attribute(Host.AndroidNs + "icon");
                if (icon != null) item.SetIcon(Host.Res.Ref(icon));
                var actionView = (string)e.Attribute(Host.AppNs + "actionViewClass") ?? (string)e.Attribute(Host.AndroidNs + "actionViewClass");
                if (actionView != null) item.ActionView = LayoutInflater.Create(actionView, context);
                menu.Items.Add(item);
            }
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;
        public MenuInflater() { }
        internal MenuInflater(Context context) { this.context = context; }
        public void Inflate(int menuRes, IMenu menu) => Menu.Inflate(menuRes, (Menu)menu, context);
    }

    public class InflateException : Exception { public InflateException(string message) : base(message) { } }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        public LayoutInflater(Context context) { this.context = context; }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>
        {
            ["View"] = typeof(View),
            ["TextView"] = typeof(Android.Widget.TextView),
            ["Button"] = typeof(Android.Widget.Button),
            ["EditText"] = typeof(Android.Widget.EditText),
            ["CheckBox"] = typeof(Android.Widget.CheckBox),
            ["ImageView"] = typeof(Android.Widget.ImageView),
            ["LinearLayout"] = typeof(Android.Widget.LinearLayout),
            ["FrameLayout"] = typeof(Android.Widget.FrameLayout),
            ["GridView"] = typeof(Android.Widget.GridView),
            ["ProgressBar"] = typeof(Android.Widget.ProgressBar),
            ["SearchView"] = typeof(Android.Widget.SearchView),
            ["android.widget.SearchView"] = typeof(Android.Widget.SearchView),
            ["WebView"] = typeof(Android.Webkit.WebView),
            ["android.webkit.WebView"] = typeof(Android.Webkit.WebView),
            ["androidx.appcompat.widget.Toolbar"] = typeof(AndroidX.AppCompat.Widget.Toolbar),
            ["androidx.drawerlayout.widget.DrawerLayout"] = typeof(AndroidX.DrawerLayout.Widget.DrawerLayout),
            ["androidx.swiperefreshlayout.widget.SwipeRefreshLayout"] = typeof(AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout),
            ["com.google.android.material.navigation.NavigationView"] = typeof(Google.Android.Material.Navigation.NavigationView),
            ["com.google.android.gms.maps.MapView"] = typeof(Android.Gms.Maps.MapView),
        };

        internal static View Create(string name, Context context)
        {
            // Only the names in the table above can be inflated here, unlike Android, which also
            // looks up other view classes by name.
            if (!types.TryGetValue(name, out var type)) throw new InflateException("Binary XML file: Error inflating class " + name);
            return (View)Activator.CreateInstance(type, context);
        }

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Build(Host.Res.Xml(resource, "layout").Root);
            if (root != null && attachToRoot) { root.AddView(view); return root; }
            return view;
        }

        View Build(XElement e)
        {
            if (e.Name.LocalName == "include")
                return Build(Host.Res.Xml(Host.Res.Ref((string)e.Attribute("layout")), "layout").Root);
            var view = Create(e.Name.LocalName, context);
            var id = (string)e.Attribute(Host.AndroidNs + "id");
            if (id != null) view.Id = Host.Res.Ref(id);
            switch ((string)e.Attribute(Host.AndroidNs + "visibility"))
            {
                case "gone": view.Visibility = ViewStates.Gone; break;
                case "invisible": view.Visibility = ViewStates.Invisible; break;
            }
            view.ApplyXml(e);
            foreach (var child in e.Elements())
            {
                if (!(view is ViewGroup group)) throw new InflateException(e.Name.LocalName + " cannot hold " + child.Name.LocalName);
                group.AddView(Build(child));
            }
            return view;
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0 }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// Always returns true here, unlike Android, which returns whether the keyboard was
        /// actually hidden.
        /// </summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        string text = "";
        public TextView(Context context) : base(context) { }

        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }

        public string Text
        {
            get => text;
            set { text = value ?? ""; TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text)); }
        }
        public string Hint { get; set; }
        public Android.Text.InputTypes InputType { get; set; }
        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public void SetText(int resId) => Text = Host.Res.GetString(resId);
        public void SetText(string value, BufferType type) => Text = value;

        internal override void ApplyXml(XElement e)
        {
            var t = (string)e.Attribute(Host.AndroidNs + "text");
            if (t != null) text = Host.Res.Text(t);
            var hint = (string)e.Attribute(Host.AndroidNs + "hint");
            if (hint != null) Hint = Host.Res.Text(hint);
        }

        internal override string Describe() => "\"" + Text.Replace("\n", "\\n") + "\"" + (string.IsNullOrEmpty(Text) && Hint != null ? " hint \"" + Hint + "\"" : "");
    }

    public class Button : TextView { public Button(Context context) : base(context) { } }
    public class EditText : TextView { public EditText(Context context) : base(context) { } }

    public class CompoundButton : Button
    {
        bool isChecked;
        public CompoundButton(Context context) : base(context) { }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set { if (isChecked == value) return; isChecked = value; CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); }
        }

        public void Toggle() => Checked = !Checked;

        internal override void ApplyXml(XElement e)
        {
            base.ApplyXml(e);
            isChecked = (string)e.Attribute(Host.AndroidNs + "checked") == "true";
        }

        internal override string Describe() => (Checked ? "[x] " : "[ ] ") + base.Describe();
    }

    public class CheckBox : CompoundButton { public CheckBox(Context context) : base(context) { } }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public sealed class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType FitCenter = new ScaleType();
        }

        internal Android.Graphics.Drawables.Drawable Drawable;
        public void SetImageResource(int resId) => Drawable = Android.Content.Res.Resources.Instance.GetDrawable(resId);
        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) => Drawable = drawable;
        public void SetImageBitmap(Android.Graphics.Bitmap bitmap) => Drawable = new Android.Graphics.Drawables.BitmapDrawable(bitmap);
        /// <summary>
        /// This setter and the two height setters below do nothing in this stub; Android applies
        /// them to how the image is laid out and scaled.
        /// </summary>
        public void SetScaleType(ScaleType scaleType) { }
        public void SetMinimumHeight(int height) { }
        public void SetMaxHeight(int height) { }

        internal override void ApplyXml(XElement e)
        {
            var src = (string)e.Attribute(Host.AndroidNs + "src");
            if (src != null) SetImageResource(Host.Res.Ref(src));
        }

        internal override string Describe() => Drawable?.ToString() ?? "(no image)";
    }

    public class LinearLayout : ViewGroup { public LinearLayout(Context context) : base(context) { } }
    public class FrameLayout : ViewGroup { public FrameLayout(Context context) : base(context) { } }
    public class ProgressBar : View { public ProgressBar(Context context) : base(context) { } }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal readonly List<AdapterView> Observers = new List<AdapterView>();
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() { foreach (var o in Observers.ToList()) o.Redraw(); }
    }

    public class AdapterView : ViewGroup
    {
        BaseAdapter adapter;
        internal readonly List<View> Rows = new List<View>();
        public AdapterView(Context context) : base(context) { }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter?.Observers.Remove(this);
                adapter = value;
                adapter?.Observers.Add(this);
                Rows.Clear();
                Redraw();
            }
        }

        /// <summary>Asks the adapter for each row, handing back the row's previous view for reuse.</summary>
        internal void Redraw()
        {
            var count = adapter?.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
                var row = adapter.GetView(i, i < Rows.Count ? Rows[i] : null, this);
                if (i < Rows.Count) Rows[i] = row; else Rows.Add(row);
                row.Parent = this;
            }
            if (Rows.Count > count) Rows.RemoveRange(count, Rows.Count - count);
        }

        public void InvalidateViews() => Redraw();
        /// <summary>
        /// Does nothing here; Android scrolls the grid to the position.
        /// </summary>
        public void SmoothScrollToPosition(int position) { }

        internal void PerformItemClick(int position)
        {
            if (position < 0 || position >= Rows.Count) throw new ArgumentOutOfRangeException(nameof(position), "the grid has " + Rows.Count + " rows");
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, Rows[position], position, adapter.GetItemId(position)));
        }
    }

    public class GridView : AdapterView { public GridView(Context context) : base(context) { } }

    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context) { }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; }
            public bool Handled { get; set; }
            public string Query { get; }
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;
        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public string Query { get; private set; } = "";
        public string QueryHint { get; private set; }

        public void SetQueryHint(string hint) => QueryHint = hint;
        /// <summary>
        /// This call and SetIconifiedByDefault are ignored here, unlike Android, where they set the
        /// search configuration and the collapsed state.
        /// </summary>
        public void SetSearchableInfo(Android.App.SearchableInfo info) { }
        public void SetIconifiedByDefault(bool iconified) { }

        internal void Submit(string query)
        {
            Query = query;
            QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false));
            QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, query));
        }

        internal override string Describe() => "query \"" + Query + "\"" + (QueryHint != null ? " hint \"" + QueryHint + "\"" : "");
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text) { Text = text; }
        public string Text { get; }
    }
}

namespace Android.Webkit
{
    using Android.Views;

    public class WebViewClient : Java.Lang.Object { }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnProgressChanged(WebView view, int newProgress) { }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public void SetSupportZoom(bool support) { }
    }

    /// <summary>Keeps the URL or HTML it was given; nothing is fetched or rendered.</summary>
    public class WebView : ViewGroup
    {
        public WebView(Context context) : base(context) { }
        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public string Html { get; private set; }
        /// <summary>
        /// The client is dropped here, so none of its callbacks run, unlike Android, which calls it
        /// as pages load.
        /// </summary>
        public void SetWebViewClient(WebViewClient client) { }
        public void LoadUrl(string url) { Url = url; Html = null; }
        public void LoadData(string data, string mimeType, string encoding) { Html = data; Url = null; }
        internal override string Describe() => Url != null ? "url " + Url : Html != null ? "html " + Html.Replace("\n", " ") : "(blank)";
    }
}
