// Stand-in for the Android device: starts the app as Android does (the manifest's application
// class, then its launcher activity), runs the commands a user gives, and prints the screen.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
    public static class Device
    {
        static int httpInFlight;
        static IDisposable listener;

        /// <summary>Starts the app in the data folder: application class, then the launcher activity.</summary>
        public static string Start(string dataDir, string appDir, double latitude, double longitude)
        {
            Boot(dataDir, appDir);
            Host.Latitude = latitude;
            Host.Longitude = longitude;
            var application = Host.Manifest.Root.Element("application");
            Host.Ui.Invoke(() =>
            {
                var appName = (string)application.Attribute(Host.AndroidNs + "name");
                var appType = appName == null ? typeof(Application) : Host.FindAppType(appName) ?? throw new TypeLoadException(appName);
                Host.Application = (Application)Activator.CreateInstance(appType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                Host.Application.OnCreate();
                // Only the LAUNCHER category is checked and the first activity that has it is
                // started, whereas Android looks for an intent filter with both the MAIN action
                // and the LAUNCHER category.
                var launcher = application.Elements("activity").FirstOrDefault(a => a.Descendants("category").Any(c => (string)c.Attribute(Host.AndroidNs + "name") == "android.intent.category.LAUNCHER"))
                    ?? throw new InvalidOperationException("the manifest names no launcher activity");
                var type = Host.FindAppType((string)launcher.Attribute(Host.AndroidNs + "name"));
                Host.StartActivity(Host.Application, new Intent(Host.Application, type));
            });
            WaitIdle();
            return Screen();
        }

        /// <summary>Everything the host recorded: analytics events, ad requests, sounds, reported errors, ...</summary>
        public static string Records() { lock (Host.Records) return string.Join("\n", Host.Records); }

        /// <summary>Boots the device on the data folder, without starting the app.</summary>
        public static void Boot(string dataDir, string appDir)
        {
            Host.DataDir = Path.GetFullPath(dataDir);
            Host.AppDir = appDir;
            Directory.CreateDirectory(Path.Combine(Host.DataDir, "Documents"));
            Environment.SetEnvironmentVariable("HOME", Host.DataDir);
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture;
            listener = DiagnosticListener.AllListeners.Subscribe(new HttpObserver());

            Host.App = System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(Host).Assembly).LoadFromAssemblyName(new AssemblyName("Volcanoes"));
            Host.Res = new ResourceTable(Host.App, Path.Combine(appDir, "Resources"));
            Host.Manifest = XDocument.Load(Path.Combine(appDir, "Properties", "AndroidManifest.xml"));
            var root = Host.Manifest.Root;
            Host.PackageName = (string)root.Attribute("package");
            Host.VersionName = (string)root.Attribute(Host.AndroidNs + "versionName");
            Host.VersionCode = (int?)root.Attribute(Host.AndroidNs + "versionCode") ?? 0;
            Host.Ui = new Looper();
            Host.Application = new Application();
        }

        public static void Stop()
        {
            listener?.Dispose();
            Host.Ui?.Stop();
        }

        /// <summary>For a test's own call only: the store then lists the item as bought.</summary>
        public static void MarkOwnedForTest(string productId) => Plugin.InAppBilling.Store.MarkOwnedForTest(productId);

        sealed class HttpObserver : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(DiagnosticListener value)
            {
                if (value.Name == "HttpHandlerDiagnosticListener") value.Subscribe(this, name => true);
            }
            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref httpInFlight);
                if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref httpInFlight);
            }
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        /// <summary>Waits until the UI loop has nothing to do, no request or pool work is pending and no work the app started runs.</summary>
        public static bool WaitIdle(int timeoutMs = 30000)
        {
            var watch = Stopwatch.StartNew();
            int quiet = 0;
            long posted = -1;
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                var now = Interlocked.Read(ref Host.Ui.Posted);
                if (Host.Ui.IsIdle && Host.Ui.AppWorkDone && Volatile.Read(ref httpInFlight) <= 0 && ThreadPool.PendingWorkItemCount == 0 && now == posted) quiet++;
                else quiet = 0;
                posted = now;
                if (quiet >= 6) return true;
                Thread.Sleep(25);
            }
            return false;
        }

        public static string Execute(string line)
        {
            var parts = line.Trim().Split(' ', 2);
            var verb = parts[0];
            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            string failure = null;
            Host.Ui.Invoke(() =>
            {
                try { Run(verb, arg); }
                catch (Exception ex) { failure = ex.Message; }
            });
            WaitIdle();
            return (failure != null ? "! " + failure + "\n" : "") + Screen();
        }

        static Activity Top => Host.Top ?? throw new InvalidOperationException("no app screen is open");

        static Android.Views.View FindView(string name)
        {
            var dialog = Host.Shown.LastOrDefault();
            var id = Host.Res.Id("id", name);
            var view = dialog?.Content?.FindViewById(id) ?? Top.Content?.FindViewById(id);
            if (view == null || id == 0) throw new InvalidOperationException("no view " + name + " on the screen");
            return view;
        }

        static void Run(string verb, string arg)
        {
            switch (verb)
            {
                case "screen": case "wait": case "": break;
                case "tap":
                    var view = FindView(arg);
                    for (var shown = view; shown != null; shown = shown.Parent)
                        if (shown.Visibility != ViewStates.Visible) throw new InvalidOperationException(arg + " is not visible");
                    if (view is CompoundButton box) box.Toggle();
                    if (view.HasTouchHandlers) view.PerformTouch();
                    view.PerformClick();
                    break;
                case "row":
                    var r = arg.Split(' ');
                    var grid = (AdapterView)FindView(r[0]);
                    int pos = int.Parse(r[1]);
                    if (r.Length > 2)
                    {
                        var inRow = grid.Rows[pos].FindViewById(Host.Res.Id("id", r[2])) ?? throw new InvalidOperationException("no view " + r[2] + " in row " + pos);
                        inRow.PerformClick();
                    }
                    else grid.PerformItemClick(pos);
                    break;
                case "type":
                    var t = arg.Split(' ', 2);
                    ((TextView)FindView(t[0])).Text = t.Length > 1 ? t[1] : "";
                    break;
                case "menu":
                    var item = Host.MenuOf(Top).FindItem(Host.Res.Id("id", arg));
                    if (item == null || !item.IsVisible) throw new InvalidOperationException("no menu item " + arg);
                    Host.SelectMenuItem(Top, item);
                    break;
                case "up":
                    var home = new MenuItem { ItemId = Android.Resource.Id.Home };
                    Host.SelectMenuItem(Top, home);
                    break;
                case "drawer":
                    var nav = Find<Google.Android.Material.Navigation.NavigationView>(Top.Content) ?? throw new InvalidOperationException("no drawer");
                    nav.Select(Host.Res.Id("id", arg));
                    break;
                case "search":
                    var searchItem = Host.MenuOf(Top).Items.FirstOrDefault(i => i.ActionView is SearchView) ?? throw new InvalidOperationException("no search on this screen");
                    searchItem.ExpandActionView();
                    ((SearchView)searchItem.ActionView).Submit(arg);
                    break;
                case "refresh":
                    ((AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout)FindView(arg)).PerformRefresh();
                    break;
                case "dialog":
                    var dialog = Host.Shown.LastOrDefault() ?? throw new InvalidOperationException("no dialog open");
                    if (arg == "dismiss") dialog.Dismiss(); else dialog.Press(arg);
                    break;
                case "pref":
                    var p = arg.Split(' ', 2);
                    var pref = Top.FragmentManager.Fragments.OfType<Android.Preferences.PreferenceFragment>().Select(f => f.FindPreference(p[0])).FirstOrDefault(x => x != null)
                        ?? throw new InvalidOperationException("no preference " + p[0]);
                    pref.UserSets(p.Length > 1 ? p[1] : null);
                    break;
                case "back":
                    var open = Host.Shown.LastOrDefault();
                    var drawer = Find<AndroidX.DrawerLayout.Widget.DrawerLayout>(Top.Content);
                    // The top dialog is dismissed whether or not it is cancelable, whereas
                    // Android's back key cancels a dialog only when it is cancelable and otherwise
                    // leaves it open.
                    if (open != null) open.Dismiss();
                    else if (drawer != null && drawer.IsOpen) drawer.CloseDrawers();
                    else Top.OnBackPressed();
                    break;
                case "push":
                    // key=value pairs; a value in double quotes keeps its spaces.
                    Push(System.Text.RegularExpressions.Regex.Matches(arg, "([^\\s=]+)=(\"[^\"]*\"|\\S*)").ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value.Trim('"')));
                    break;
                case "position":
                    var c = arg.Split(' ');
                    Host.Latitude = double.Parse(c[0], CultureInfo.InvariantCulture);
                    Host.Longitude = double.Parse(c[1], CultureInfo.InvariantCulture);
                    break;
                case "map":
                    MapCommand(arg);
                    break;
                default:
                    throw new InvalidOperationException("unknown command " + verb + " (tap, row, type, menu, up, drawer, search, refresh, dialog, pref, back, push, position, map, screen)");
            }
        }

        static void MapCommand(string arg)
        {
            var map = Find<Android.Gms.Maps.MapView>(Top.Content)?.Map ?? throw new InvalidOperationException("no map on the screen");
            var a = arg.Split(' ', 2);
            switch (a[0])
            {
                case "camera":
                    var n = a[1].Split(' ').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                    map.MoveCamera(Android.Gms.Maps.CameraUpdateFactory.NewLatLngZoom(new Android.Gms.Maps.Model.LatLng(n[0], n[1]), (float)n[2]));
                    break;
                case "marker":
                case "info":
                    var marker = map.Markers.FirstOrDefault(m => m.Title == a[1]) ?? throw new InvalidOperationException("no marker " + a[1]);
                    marker.ShowInfoWindow();
                    if (a[0] == "info") map.ClickInfoWindow(marker);
                    break;
                default:
                    throw new InvalidOperationException("map camera LAT LNG ZOOM | map marker TITLE | map info TITLE");
            }
        }

        /// <summary>Delivers a push to the messaging service the manifest declares.</summary>
        public static void Push(IDictionary<string, string> data)
        {
            var service = Host.Manifest.Root.Element("application").Elements("service")
                .Select(s => Host.FindAppType((string)s.Attribute(Host.AndroidNs + "name")))
                .FirstOrDefault(t => t != null && typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t))
                ?? throw new InvalidOperationException("the manifest declares no messaging service");
            // The service is built with its parameterless constructor, gets no OnCreate call and
            // receives the message on the calling thread: the UI loop when the push command sends
            // it. Android runs the service's onCreate first, and Firebase calls OnMessageReceived
            // off the main thread.
            var instance = (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(service);
            instance.OnMessageReceived(new Firebase.Messaging.RemoteMessage(data));
        }

        static T Find<T>(Android.Views.View view) where T : Android.Views.View
        {
            if (view == null) return null;
            if (view is T t) return t;
            foreach (var c in view.Children)
            {
                var f = Find<T>(c);
                if (f != null) return f;
            }
            return null;
        }

        public static string Screen() => Host.Ui.Invoke(Render);

        static string Render()
        {
            var sb = new StringBuilder();
            var top = Host.Top;
            if (top == null) sb.AppendLine("(no app screen: the app is closed)");
            else
            {
                var bar = (top as AndroidX.AppCompat.App.AppCompatActivity)?.SupportActionBar;
                sb.AppendLine("activity " + top.GetType().Name + " title \"" + (bar?.Title ?? top.Title) + "\"" + (bar != null && bar.DisplayHomeAsUp ? " [up]" : ""));
                foreach (var f in (top as AndroidX.Fragment.App.FragmentActivity)?.SupportFragmentManager.All ?? new List<AndroidX.Fragment.App.Fragment>())
                    sb.AppendLine("fragment " + f.GetType().Name);
                foreach (var f in top.FragmentManager.Fragments) sb.AppendLine("fragment " + f.GetType().Name);
                var drawer = Find<AndroidX.DrawerLayout.Widget.DrawerLayout>(top.Content);
                if (drawer != null && drawer.IsOpen)
                {
                    var nav = Find<Google.Android.Material.Navigation.NavigationView>(drawer);
                    sb.AppendLine("drawer open: " + string.Join(" | ", nav.Menu.Items.Select(i => i.Title + " [" + Host.Res.Name(i.ItemId) + "]")));
                }
                else Describe(sb, top.Content, "  ");
                foreach (var f in top.FragmentManager.Fragments.OfType<Android.Preferences.PreferenceFragment>())
                    foreach (var p in f.PreferenceScreen.Items)
                        sb.AppendLine("  pref " + p.Key + " \"" + p.Title + "\" " + p.Describe() + (p.Summary != null ? " summary \"" + p.Summary + "\"" : ""));
                var menu = Host.MenuOf(top);
                var items = menu.Items.Where(i => i.IsVisible).Select(i => i.Title + " [" + Host.Res.Name(i.ItemId) + "]").ToList();
                if (items.Count > 0) sb.AppendLine("menu: " + string.Join(" | ", items));
            }
            foreach (var d in Host.Shown)
            {
                sb.AppendLine("dialog \"" + d.TitleText + "\": " + d.Message?.Replace("\n", " "));
                if (d.Content != null) Describe(sb, d.Content, "    ");
                if (d.Buttons.Count > 0) sb.AppendLine("  buttons: " + string.Join(" | ", d.Buttons.Select(b => b.Which + " \"" + b.Label + "\"")));
            }
            if (Host.Hud != null) sb.AppendLine("hud \"" + Host.Hud + "\"");
            lock (Host.Notifications)
                foreach (var n in Host.Notifications)
                    sb.AppendLine("notification [" + n.ChannelId + "] \"" + n.Title + "\": " + n.Text);
            lock (Host.IntentsSent) foreach (var i in Host.IntentsSent) sb.AppendLine("intent sent: " + i);
            lock (Host.Records) foreach (var r in Host.Records.Where(r => !r.StartsWith("analytics: ") && !r.StartsWith("ad requested"))) sb.AppendLine("recorded: " + r);
            lock (Host.Errors) foreach (var e in Host.Errors) sb.AppendLine("exception: " + e);
            return sb.ToString();
        }

        static void Describe(StringBuilder sb, Android.Views.View view, string indent)
        {
            if (view == null || view.Visibility == ViewStates.Gone) return;
            var name = view.Id != 0 ? Host.Res.Name(view.Id) : null;
            var text = view.Describe();
            var leaf = !view.Children.Any();
            if (name != null || (text.Length > 0 && text != "\"\""))
                sb.AppendLine(indent + (name != null ? "[" + name + "] " : "") + view.GetType().Name + (text.Length > 0 ? " " + text : "")
                    + (view.Background != null ? " bg " + view.Background : "") + (view.Visibility == ViewStates.Invisible ? " (invisible)" : ""));
            if (view is AdapterView grid)
            {
                for (int i = 0; i < grid.Rows.Count; i++)
                {
                    var row = new StringBuilder();
                    Describe(row, grid.Rows[i], "");
                    sb.AppendLine(indent + "  row " + i + ": " + string.Join("; ", row.ToString().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0)));
                }
                return;
            }
            if (view is Android.Gms.Maps.MapView mapView && mapView.Map != null)
            {
                var map = mapView.Map;
                var b = map.Projection.VisibleRegion.LatLngBounds;
                sb.AppendLine(indent + "map camera " + map.CameraPosition.Target + " zoom " + map.CameraPosition.Zoom + " bounds " + b.Southwest + " " + b.Northeast);
                foreach (var m in map.Markers) sb.AppendLine(indent + "  marker " + m);
                if (map.InfoWindow != null) sb.AppendLine(indent + "  info window \"" + map.InfoWindow.Title + "\": " + map.InfoWindow.Snippet);
                sb.AppendLine(indent + "  lines " + map.Polylines.Count + ", areas " + map.Polygons.Count
                    + (map.Polygons.Count > 0 ? " (fill " + string.Join(", ", map.Polygons.Select(p => "#" + p.FillColor.ToString("X8"))) + ")" : "") + ", circles " + map.Circles.Count
                    + (map.Circles.Count > 0 ? " (radii km " + string.Join(", ", map.Circles.Select(c => Math.Round(c.Radius / 1000, 1).ToString(CultureInfo.InvariantCulture))) + ")" : ""));
            }
            foreach (var c in view.Children) Describe(sb, c, indent + "  ");
        }
    }
}
