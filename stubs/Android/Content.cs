// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res: contexts, intents,
// shared preferences kept as files in the device's data folder, the package manager reading the
// app's manifest, resources and assets read from the app's files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.StandIn;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000, NewTask = 0x10000000 }

    public class ComponentName : Java.Lang.Object
    {
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string VibratorService = "vibrator";
        public const string InputMethodService = "input_method";
        public const string SearchService = "search";

        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();

        public virtual Res.Resources Resources => Res.Resources.Instance;
        public virtual Res.AssetManager Assets => Res.AssetManager.Instance;
        public virtual Context ApplicationContext => Host.Application;
        public virtual string PackageName => Host.PackageName;
        public virtual PM.PackageManager PackageManager => PM.PackageManager.Instance;

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        public string GetString(int resId) => Resources.GetString(resId);

        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id);

        public virtual void StartActivity(Intent intent) => Host.StartActivity(this, intent);

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                {
                    switch (name)
                    {
                        case ConnectivityService: service = new Android.Net.ConnectivityManager(); break;
                        case LocationService: service = new Android.Locations.LocationManager(); break;
                        case NotificationService: service = new Android.App.NotificationManager(); break;
                        case VibratorService: service = new Android.OS.Vibrator(); break;
                        case InputMethodService: service = new Android.Views.InputMethods.InputMethodManager(); break;
                        case SearchService: service = new Android.App.SearchManager(); break;
                        default: return null;
                    }
                    services[name] = service;
                }
                return service;
            }
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        /// <summary>
        /// The base context is ignored, so nothing is delegated to it, unlike Xamarin.Android,
        /// whose ContextWrapper forwards its calls to the base context; every call here goes to the
        /// shared Host values of Context.
        /// </summary>
        public ContextWrapper(Context baseContext) { }
        public ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
    }

    public class ActivityNotFoundException : Exception { public ActivityNotFoundException(string message) : base(message) { } }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public readonly Dictionary<string, object> Extras = new Dictionary<string, object>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context context, Type type) { TargetType = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; private set; }
        public Type TargetType { get; }
        public ActivityFlags Flags { get; private set; }

        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, string[] value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { Extras[name] = value; return this; }
        public Intent PutExtra(string name, Intent value) { Extras[name] = value; return this; }
        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var v) ? v as string : null;
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;
        /// <summary>
        /// Unlike Android, setting the data here keeps any type set earlier with SetType. Android's
        /// setData clears the type.
        /// </summary>
        public Intent SetData(Android.Net.Uri uri) { Data = uri; return this; }
        /// <summary>
        /// Unlike Android, setting the type here keeps any data set earlier. Android's setType
        /// clears the data.
        /// </summary>
        public Intent SetType(string type) { Type = type; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        public override string ToString()
        {
            var parts = new List<string> { Action ?? TargetType?.Name };
            if (Data != null) parts.Add(Data.ToString());
            if (Type != null) parts.Add("type=" + Type);
            foreach (var e in Extras)
                parts.Add(e.Key.Replace("android.intent.extra.", "") + "=" + (e.Value is string[] a ? string.Join(",", a) : e.Value is Intent i ? "{" + i + "}" : e.Value?.ToString()).Replace("\n", "\\n"));
            return string.Join(" ", parts);
        }
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        bool Commit();
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);
        bool GetBoolean(string key, bool defValue);
        float GetFloat(string key, float defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    /// <summary>Shared preferences kept as one JSON file per name in the device's data folder.</summary>
    public sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly Dictionary<string, SharedPreferences> all = new Dictionary<string, SharedPreferences>();
        readonly string path;
        readonly Dictionary<string, JsonElement> values;

        SharedPreferences(string name)
        {
            path = Path.Combine(Host.PrefsDir, name + ".json");
            values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)) : new Dictionary<string, JsonElement>();
        }

        public static SharedPreferences Get(string name)
        {
            lock (all)
            {
                var key = Path.Combine(Host.PrefsDir, name);
                if (!all.TryGetValue(key, out var prefs)) all[key] = prefs = new SharedPreferences(name);
                return prefs;
            }
        }

        T Read<T>(string key, T defValue)
        {
            lock (values)
            {
                if (!values.TryGetValue(key, out var v)) return defValue;
                // Only strings and booleans are checked by kind. Numbers keep no Java type in
                // JSON, so a value put with PutInt reads back through GetLong or GetFloat. Android
                // throws ClassCastException for such a mismatch.
                if (typeof(T) == typeof(string) && v.ValueKind != JsonValueKind.String) throw new InvalidCastException(key + " is not a String");
                if (typeof(T) == typeof(bool) && v.ValueKind != JsonValueKind.True && v.ValueKind != JsonValueKind.False) throw new InvalidCastException(key + " is not a Boolean");
                return v.Deserialize<T>();
            }
        }

        ISharedPreferencesEditor Write(string key, object value)
        {
            lock (values) values[key] = JsonSerializer.SerializeToElement(value);
            return this;
        }

        public bool Contains(string key) { lock (values) return values.ContainsKey(key); }
        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);
        public float GetFloat(string key, float defValue) => Read(key, defValue);
        public int GetInt(string key, int defValue) => Read(key, defValue);
        public long GetLong(string key, long defValue) => Read(key, defValue);
        public string GetString(string key, string defValue) => Read(key, defValue);
        /// <summary>
        /// The editor is the preferences object itself, so each Put or Remove is seen at once by
        /// the getters, before Commit. On Android an editor buffers its changes until commit or
        /// apply. Commit here only saves to the file.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;
        public ISharedPreferencesEditor PutBoolean(string key, bool value) => Write(key, value);
        public ISharedPreferencesEditor PutFloat(string key, float value) => Write(key, value);
        public ISharedPreferencesEditor PutInt(string key, int value) => Write(key, value);
        public ISharedPreferencesEditor PutLong(string key, long value) => Write(key, value);
        public ISharedPreferencesEditor PutString(string key, string value) => value == null ? Remove(key) : Write(key, value);
        public ISharedPreferencesEditor Remove(string key) { lock (values) values.Remove(key); return this; }

        public bool Commit()
        {
            lock (values)
            {
                Directory.CreateDirectory(Host.PrefsDir);
                File.WriteAllText(path, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
            }
            // A failed write throws an IO exception from File.WriteAllText instead of returning
            // false, as Android's commit does.
            return true;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    [Flags] public enum PackageInfoFlags { None = 0 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public static readonly PackageManager Instance = new PackageManager();

        public class NameNotFoundException : Exception { public NameNotFoundException(string name) : base(name) { } }

        /// <summary>Only the app itself is installed.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Host.PackageName) throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = Host.PackageName, VersionName = Host.VersionName, VersionCode = Host.VersionCode };
        }
    }
}

namespace Android.Content.Res
{
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    public class Configuration : Java.Lang.Object
    {
        /// <summary>
        /// The orientation stays Portrait unless code sets it. On Android the configuration follows
        /// the device.
        /// </summary>
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    public class Resources : Java.Lang.Object
    {
        public static readonly Resources Instance = new Resources();

        public class NotFoundException : Exception { public NotFoundException(string message) : base(message) { } }

        public Configuration Configuration { get; } = new Configuration();

        public string GetString(int id) => Host.Res.GetString(id);

        public Android.Graphics.Color GetColor(int id) => new Android.Graphics.Color(Host.Res.GetColor(id));

        public Android.Graphics.Drawables.Drawable GetDrawable(int id)
        {
            var type = Host.Res.TypeOf(id);
            if ((type != "drawable" && type != "mipmap") || !Host.Res.HasFile(id))
                throw new NotFoundException("Drawable resource ID #0x" + id.ToString("x"));
            return new Android.Graphics.Drawables.ResourceDrawable(id);
        }
    }

    public class AssetManager : Java.Lang.Object
    {
        public static readonly AssetManager Instance = new AssetManager();

        public Stream Open(string fileName)
        {
            var path = Path.Combine(Host.AppDir, "Assets", fileName);
            if (!File.Exists(path)) throw new FileNotFoundException(fileName);
            return File.OpenRead(path);
        }
    }
}
