// Stand-in for the Android host: the device state the other stand-in classes share (data folder,
// app files, resource table, UI looper, activity stack and what the host records).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;

namespace Android.StandIn
{
    public static partial class Host
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        public static readonly XNamespace AppNs = "http://schemas.android.com/apk/res-auto";

        public static string DataDir;
        public static string AppDir;
        public static Assembly App;
        public static ResourceTable Res;
        public static XDocument Manifest;
        public static string PackageName, VersionName;
        public static int VersionCode;
        public static double Latitude = 37.50, Longitude = 15.09;
        public static bool LocationPermissionGranted;
        public static readonly List<global::Android.App.Activity> Stack = new List<global::Android.App.Activity>();
        public static global::Android.App.Application Application;
        public static readonly List<string> Records = new List<string>();
        public static readonly List<string> Errors = new List<string>();
        public static readonly List<global::Android.App.Notification> Notifications = new List<global::Android.App.Notification>();
        public static readonly List<global::Android.App.Dialog> Dialogs = new List<global::Android.App.Dialog>();
        public static string Hud;
        public static Looper Ui;

        public static void Record(string text)
        {
            lock (Records) Records.Add(text);
        }

        public static void Error(Exception ex)
        {
            while (ex is AggregateException && ex.InnerException != null) ex = ex.InnerException;
            lock (Errors) Errors.Add(ex.GetType().Name + ": " + ex.Message + " @ " + (ex.StackTrace ?? "").Split('\n').FirstOrDefault()?.Trim());
        }

        public static string PrefsDir => Path.Combine(DataDir, "shared_prefs");

        public static global::Android.App.Activity Top => Stack.LastOrDefault(a => !a.IsFinishing);

        public static Type FindAppType(string javaName)
        {
            return App.GetTypes().FirstOrDefault(t => t.FullName == javaName)
                ?? App.GetTypes().FirstOrDefault(t => javaName.EndsWith("." + t.Name));
        }
    }

    /// <summary>One UI thread with a message queue and a SynchronizationContext.</summary>
    public sealed class Looper : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        public readonly Thread Thread;
        int busy, workers;
        public long Posted;

        // The UI thread's execution context carries this value, and with it every Task.Run, request and
        // await continuation the app starts from there; it counts the other threads running such work.
        readonly AsyncLocal<object> appWork;

        public Looper()
        {
            appWork = new AsyncLocal<object>(e =>
            {
                if (!e.ThreadContextChanged || Thread.CurrentThread == this.Thread || (e.PreviousValue == null) == (e.CurrentValue == null)) return;
                Interlocked.Add(ref workers, e.CurrentValue != null ? 1 : -1);
            });
            Thread = new Thread(Run) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        void Run()
        {
            SetSynchronizationContext(this);
            appWork.Value = this;
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception ex) { Host.Error(ex); }
                finally { Interlocked.Decrement(ref busy); }
            }
        }

        public bool IsIdle => Volatile.Read(ref busy) == 0;

        /// <summary>No other thread runs work the app started from the UI thread.</summary>
        public bool AppWorkDone => Volatile.Read(ref workers) == 0;

        /// <summary>Posts to the loop; once the device is off, posts are dropped as on a dead looper.</summary>
        public void Enqueue(Action action)
        {
            Interlocked.Increment(ref busy);
            Interlocked.Increment(ref Posted);
            try { queue.Add(action); }
            catch (InvalidOperationException) { Interlocked.Decrement(ref busy); }
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread) d(state); else Invoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy() => this;

        public T Invoke<T>(Func<T> func)
        {
            if (Thread.CurrentThread == Thread) return func();
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Enqueue(() => { try { result = func(); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) throw new Exception(error.Message, error);
            return result;
        }

        public void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        public void Stop() => queue.CompleteAdding();
    }

    /// <summary>The app's resources: ids from its Resource designer, values and files from its Resources folder.</summary>
    public sealed class ResourceTable
    {
        readonly Dictionary<int, (string Type, string Name)> byId = new Dictionary<int, (string, string)>();
        readonly Dictionary<string, int> byName = new Dictionary<string, int>();
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        readonly Dictionary<string, string> colors = new Dictionary<string, string>();
        readonly Dictionary<string, string[]> arrays = new Dictionary<string, string[]>();
        readonly string dir;

        public ResourceTable(Assembly app, string resourcesDir)
        {
            dir = resourcesDir;
            foreach (var attr in app.GetCustomAttributes<global::Android.Runtime.ResourceDesignerAttribute>().Where(a => a.IsApplication))
            {
                var designer = app.GetType(attr.FullName, true);
                foreach (var nested in designer.GetNestedTypes())
                    foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        var type = nested.Name.ToLowerInvariant();
                        int id = (int)f.GetValue(null);
                        byId[id] = (type, f.Name);
                        byName[type + "/" + f.Name] = id;
                    }
            }
            // Only the unqualified values folder is read, so qualified folders such as one for
            // another language never apply, whereas Android picks the values that best match the
            // device configuration.
            foreach (var file in Directory.GetFiles(Path.Combine(dir, "values"), "*.xml"))
                foreach (var e in XDocument.Load(file).Root.Elements())
                {
                    var name = (string)e.Attribute("name");
                    if (e.Name.LocalName == "string") strings[name] = Unescape(e.Value);
                    if (e.Name.LocalName == "color") colors[name] = e.Value.Trim();
                    if (e.Name.LocalName == "string-array") arrays[name] = e.Elements("item").Select(i => Unescape(i.Value)).ToArray();
                }
        }

        static string Unescape(string s) => s.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n").Trim('"');

        public string Name(int id) => byId.TryGetValue(id, out var n) ? n.Name : null;
        public string TypeOf(int id) => byId.TryGetValue(id, out var n) ? n.Type : null;
        public int Id(string type, string name) => byName.TryGetValue(type + "/" + name, out var id) ? id : 0;

        /// <summary>Resolves a reference such as "@+id/grid" or "@string/ok" to its id.</summary>
        public int Ref(string reference)
        {
            var s = reference.TrimStart('@', '+');
            var slash = s.IndexOf('/');
            return slash < 0 ? 0 : Id(s.Substring(0, slash), s.Substring(slash + 1));
        }

        public string Text(string value) => value != null && value.StartsWith("@string/") ? GetString(Ref(value)) : value;

        /// <summary>The items of a string-array named by a reference such as "@array/radii", or none.</summary>
        public string[] Array(string reference) => reference != null && arrays.TryGetValue(reference.Substring(reference.IndexOf('/') + 1), out var a) ? a : new string[0];

        public string GetString(int id)
        {
            var name = Name(id);
            if (name == null || TypeOf(id) != "string" || !strings.TryGetValue(name, out var s))
                throw new global::Android.Content.Res.Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
            return s;
        }

        public int GetColor(int id)
        {
            var name = Name(id);
            if (name == null || !colors.TryGetValue(name, out var s))
                throw new global::Android.Content.Res.Resources.NotFoundException("Color resource ID #0x" + id.ToString("x"));
            // A short form such as #RGB or #ARGB is read as plain hex and gets full alpha, and a
            // value that refers to another color fails to parse. Android expands the short forms
            // and follows the reference.
            var argb = Convert.ToUInt32(s.TrimStart('#'), 16);
            if (s.Length <= 7) argb |= 0xff000000;
            return unchecked((int)argb);
        }

        /// <summary>The XML file of a layout, menu or xml resource; throws as Android does when it is missing.</summary>
        public XDocument Xml(int id, string type)
        {
            var name = Name(id);
            var path = name == null ? null : Path.Combine(dir, type, name + ".xml");
            if (path == null || TypeOf(id) != type || !File.Exists(path))
                throw new global::Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x") + " type " + type);
            return XDocument.Load(path);
        }

        public bool HasFile(int id)
        {
            var type = TypeOf(id);
            return type != null && Directory.Exists(Path.Combine(dir, type)) && Directory.GetFiles(Path.Combine(dir, type), Name(id) + ".*").Length > 0;
        }
    }
}
