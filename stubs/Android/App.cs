// Stand-in for Android.App: activities and their lifecycle, the application, dialogs, the framework
// fragment manager, services, notifications and the manifest attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Type ParentActivity { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public class Application : ContextWrapper
    {
        public Application() { }
        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        public static Context Context => Host.Application;
        public virtual void OnCreate() { }
    }

    public class Service : ContextWrapper
    {
    }

    public class Activity : ContextWrapper
    {
        internal Android.Views.View Content;
        internal Android.Views.Menu OptionsMenu;
        internal bool Resumed, Started;
        string title;

        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public string Title
        {
            get => title ?? Host.Res.Text(GetType().GetCustomAttributes(typeof(ActivityAttribute), false).OfType<ActivityAttribute>().FirstOrDefault()?.Label) ?? GetType().Name;
            set => title = value;
        }
        public virtual MenuInflater MenuInflater => new MenuInflater();
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public FragmentManager FragmentManager { get; }
        public IWindowManager WindowManager { get; } = new WindowManagerImpl();
        /// <summary>
        /// Always null in this stub, unlike Android, which gives the view that has focus.
        /// </summary>
        public Android.Views.View CurrentFocus => null;
        /// <summary>
        /// Gives an empty ComponentName in this stub; Android names the activity's package and
        /// class.
        /// </summary>
        public ComponentName ComponentName => new ComponentName();

        public Activity() { FragmentManager = new FragmentManager(this); }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => false;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }
        public virtual void OnBackPressed() => Finish();

        public void SetContentView(int layoutResId) { Content = LayoutInflater.Inflate(layoutResId, null); }

        public Android.Views.View FindViewById(int id) => Content?.FindViewById(id);

        public T FindViewById<T>(int id) where T : Android.Views.View => (T)FindViewById(id);

        public void RunOnUiThread(Action action) => Host.Ui.Enqueue(action);

        public void SetProgress(int progress) { }

        public void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Host.Ui.Enqueue(() => Host.Remove(this));
        }

        public void InvalidateOptionsMenu() => OptionsMenu = null;

        internal void PerformCreate() => OnCreate(null);
        internal void PerformStart() { if (Started) return; Started = true; OnStart(); FragmentHost?.DispatchStart(); }
        internal void PerformResume() { if (Resumed) return; Resumed = true; OnResume(); FragmentHost?.DispatchResume(); }
        internal void PerformPause() { if (!Resumed) return; Resumed = false; FragmentHost?.DispatchPause(); OnPause(); }
        internal void PerformStop() { if (!Started) return; Started = false; FragmentHost?.DispatchStop(); OnStop(); }
        internal void PerformDestroy() => OnDestroy();
        internal void PerformRequestPermissionsResult(int code, string[] permissions, Android.Content.PM.Permission[] results) => OnRequestPermissionsResult(code, permissions, results);

        /// <summary>The AndroidX fragment host, when the activity is a FragmentActivity.</summary>
        internal virtual IFragmentHost FragmentHost => null;
    }

    internal interface IFragmentHost
    {
        void DispatchStart();
        void DispatchResume();
        void DispatchPause();
        void DispatchStop();
        IEnumerable<object> MenuFragments { get; }
    }

    public interface IWindowManager { IDisplay DefaultDisplay { get; } }
    public interface IDisplay { void GetMetrics(Android.Util.DisplayMetrics metrics); }

    sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager, IDisplay
    {
        public IDisplay DefaultDisplay => this;
        /// <summary>
        /// Leaves the metrics unfilled, unlike Android, which writes the display's size and density
        /// into them.
        /// </summary>
        public void GetMetrics(Android.Util.DisplayMetrics metrics) { }
    }

    /// <summary>A dialog on the device's screen until a button, dismiss or back closes it.</summary>
    public class Dialog : Java.Lang.Object
    {
        internal readonly List<(string Which, string Label, Action Click)> Buttons = new List<(string, string, Action)>();
        public string TitleText { get; internal set; }
        public string Message { get; internal set; }
        internal Android.Views.View Content;
        internal Action OnDismissed;
        public void SetTitle(string title) => TitleText = title;
        /// <summary>
        /// Ignored here; Android uses it to set whether a touch outside closes the dialog.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel) { }
        internal Activity Owner;
        public void Show() { Owner = Host.Top; lock (Host.Dialogs) Host.Dialogs.Add(this); }
        public void Dismiss() { lock (Host.Dialogs) Host.Dialogs.Remove(this); OnDismissed?.Invoke(); }

        internal void Press(string which)
        {
            var button = Buttons.FirstOrDefault(b => b.Which == which || string.Equals(b.Label, which, StringComparison.OrdinalIgnoreCase));
            if (button.Which == null) throw new InvalidOperationException("the dialog has no button " + which);
            Dismiss();
            button.Click?.Invoke();
        }
    }

    public class AlertDialog : Dialog
    {
        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new AlertDialog();
            public Builder(Context context) { }

            public Builder SetTitle(string title) { dialog.TitleText = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Add("positive", textId, handler, -1);
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Add("negative", textId, handler, -2);

            Builder Add(string which, int textId, EventHandler<DialogClickEventArgs> handler, int code)
            {
                dialog.Buttons.Add((which, Host.Res.GetString(textId), () => handler?.Invoke(dialog, new DialogClickEventArgs(code))));
                return this;
            }

            public AlertDialog Show() { dialog.Show(); return dialog; }
        }
    }

    /// <summary>The framework fragment, as the pro-features preference screen uses it.</summary>
    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }
        public Context Context => Activity;
        public Bundle Arguments { get; set; }
        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnResume() { }
        public void StartActivity(Intent intent) => Activity.StartActivity(intent);
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly Activity activity;
        internal FragmentManager(Activity activity) { this.activity = activity; }
        internal readonly List<Fragment> Fragments = new List<Fragment>();

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        internal void Replace(int containerId, Fragment fragment)
        {
            var container = activity.FindViewById<ViewGroup>(containerId) ?? throw new ArgumentException("No view found for id 0x" + containerId.ToString("x"));
            // Clears every fragment, not only those in this container, and runs no teardown
            // callbacks for the old ones. Android removes just this container's fragments and
            // destroys them.
            Fragments.Clear();
            container.RemoveAllViews();
            fragment.Activity = activity;
            Fragments.Add(fragment);
            fragment.OnCreate(null);
            var view = fragment.OnCreateView(activity.LayoutInflater, container, null);
            if (view != null) container.AddView(view);
            if (activity.Resumed) fragment.OnResume();
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<Action> actions = new List<Action>();
        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }
        public FragmentTransaction Replace(int containerId, Fragment fragment) { actions.Add(() => manager.Replace(containerId, fragment)); return this; }
        /// <summary>
        /// Returns 0 and skips the Android check that throws once state is saved. Android returns a
        /// negative number when nothing went on the back stack.
        /// </summary>
        public int Commit() { var run = actions.ToList(); Host.Ui.Enqueue(() => run.ForEach(a => a())); return 0; }
    }

    [Flags] public enum PendingIntentFlags { OneShot = 0x40000000, Immutable = 0x4000000 }

    public class PendingIntent : Java.Lang.Object
    {
        public Intent Intent { get; private set; }
        /// <summary>
        /// Ignores requestCode and flags; Android uses the request code to tell pending intents
        /// apart and the flags for one-shot use and immutability.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }

    public enum NotificationImportance { Default = 3, High = 4 }
    [Flags] public enum NotificationDefaults { Sound = 1, Vibrate = 2 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; set; }
        public NotificationImportance Importance { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Vibration and sound settings are dropped by this stub; Android keeps them on the
        /// channel.
        /// </summary>
        public void EnableVibration(bool enable) { }
        public void SetVibrationPattern(long[] pattern) { }
        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes attributes) { }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public NotificationDefaults Defaults { get; set; }
        public long[] Vibrate { get; set; }
        public Android.Net.Uri Sound { get; set; }
        internal int Id;
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();

        public NotificationChannel GetNotificationChannel(string channelId) { lock (Channels) return Channels.TryGetValue(channelId, out var c) ? c : null; }
        /// <summary>
        /// Replaces a channel with the same id outright; Android keeps the existing channel and
        /// updates only some fields, such as name and description.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { lock (Channels) Channels[channel.Id] = channel; }

        public void Notify(int id, Notification notification)
        {
            notification.Id = id;
            lock (Host.Notifications)
            {
                Host.Notifications.RemoveAll(n => n.Id == id);
                Host.Notifications.Add(notification);
            }
        }
    }

    public class SearchManager : Java.Lang.Object
    {
        /// <summary>
        /// Always gives an info object here; Android gives null for an activity that is not
        /// declared searchable.
        /// </summary>
        public SearchableInfo GetSearchableInfo(ComponentName componentName) => new SearchableInfo();
    }

    public class SearchableInfo : Java.Lang.Object { }
}
