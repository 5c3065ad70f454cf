// Stand-in for AndroidX (AppCompat, Fragment, Core, DrawerLayout, SwipeRefreshLayout) and the
// Material navigation view: the support fragment manager runs fragments' lifecycle, transactions
// commit on the next turn of the UI loop, and navigation goes up to the parent an activity names.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace AndroidX.AppCompat.App
{
    public class ActionBar : Java.Lang.Object
    {
        internal readonly Activity Owner;
        internal ActionBar(Activity owner) { Owner = owner; }
        public bool DisplayHomeAsUp { get; private set; }
        string title;
        public string Title { get => title ?? Owner.Title; set => title = value; }
        public void SetDisplayHomeAsUpEnabled(bool enabled) => DisplayHomeAsUp = enabled;
        /// <summary>
        /// Does nothing in this stub, unlike AndroidX, which sets the drawable shown as the up
        /// button.
        /// </summary>
        public void SetHomeAsUpIndicator(int resId) { }
    }

    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => SupportActionBar = toolbar == null ? null : new ActionBar(this);
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup { public Toolbar(Context context) : base(context) { } }
}

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : Activity, IFragmentHost
    {
        public FragmentManager SupportFragmentManager { get; }
        public FragmentActivity() { SupportFragmentManager = new FragmentManager(this); }
        internal override IFragmentHost FragmentHost => this;
        void IFragmentHost.DispatchStart() => SupportFragmentManager.All.ForEach(f => f.PerformStart());
        void IFragmentHost.DispatchResume() => SupportFragmentManager.All.ForEach(f => f.PerformResume());
        void IFragmentHost.DispatchPause() => SupportFragmentManager.All.ForEach(f => f.PerformPause());
        void IFragmentHost.DispatchStop() => SupportFragmentManager.All.ForEach(f => f.PerformStop());
        IEnumerable<object> IFragmentHost.MenuFragments => SupportFragmentManager.All.Where(f => f.HasOptionsMenu);
    }

    public class Fragment : Java.Lang.Object
    {
        bool hasOptionsMenu;
        internal bool Resumed, Started;
        internal int ContainerId;

        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;
        public bool RetainInstance { get; set; }
        public Bundle Arguments { get; set; }
        public Android.Views.View View { get; internal set; }
        public bool HasOptionsMenu
        {
            get => hasOptionsMenu;
            set { hasOptionsMenu = value; Activity?.InvalidateOptionsMenu(); }
        }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnDestroy() { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        internal void PerformStart() { if (Started) return; Started = true; OnStart(); }
        internal void PerformResume() { if (Resumed) return; Resumed = true; OnResume(); }
        internal void PerformPause() { if (!Resumed) return; Resumed = false; OnPause(); }
        /// <summary>
        /// Only clears Started here; AndroidX also calls the fragment's OnStop, a callback this
        /// stub Fragment lacks.
        /// </summary>
        internal void PerformStop() => Started = false;
    }

    public class DialogFragment : Fragment
    {
        public const int StyleNoTitle = 1;
        public Dialog Dialog { get; private set; }
        /// <summary>
        /// Ignores style and theme in this stub, unlike AndroidX, which applies them to the dialog
        /// it creates.
        /// </summary>
        public void SetStyle(int style, int theme) { }

        public void Show(FragmentManager manager, string tag) => Host.Ui.Enqueue(() =>
        {
            Activity = manager.Activity;
            Dialog = new Dialog();
            Dialog.OnDismissed = () => manager.Detach(this);
            manager.All.Add(this);
            OnCreate(null);
            View = OnCreateView(Activity.LayoutInflater, null, null);
            Dialog.Content = View;
            Dialog.Show();
            if (Activity.Started) PerformStart();
            if (Activity.Resumed) PerformResume();
        });

        public void Dismiss() => Dialog?.Dismiss();
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentActivity Activity;
        internal readonly List<Fragment> All = new List<Fragment>();
        internal FragmentManager(FragmentActivity activity) { Activity = activity; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        internal void Detach(Fragment fragment)
        {
            if (!All.Remove(fragment)) return;
            fragment.PerformPause();
            fragment.PerformStop();
            fragment.OnDestroy();
            if (fragment.HasOptionsMenu) Activity.InvalidateOptionsMenu();
        }

        internal void Replace(int containerId, Fragment fragment)
        {
            var container = Activity.FindViewById<ViewGroup>(containerId) ?? throw new ArgumentException("No view found for id 0x" + containerId.ToString("x") + " for fragment " + fragment.GetType().Name);
            foreach (var old in All.Where(f => f.ContainerId == containerId).ToList()) Detach(old);
            container.RemoveAllViews();
            fragment.Activity = Activity;
            fragment.ContainerId = containerId;
            All.Add(fragment);
            fragment.OnCreate(null);
            fragment.View = fragment.OnCreateView(Activity.LayoutInflater, container, null);
            if (fragment.View != null) container.AddView(fragment.View);
            if (Activity.Started) fragment.PerformStart();
            if (Activity.Resumed) fragment.PerformResume();
            Activity.InvalidateOptionsMenu();
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager manager;
        readonly List<Action> actions = new List<Action>();
        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) { actions.Add(() => manager.Replace(containerViewId, fragment)); return this; }
        /// <summary>
        /// Skips the state check in this stub; the AndroidX Commit throws IllegalStateException
        /// once the activity's state has been saved.
        /// </summary>
        public int Commit() => CommitAllowingStateLoss();
        /// <summary>
        /// Returns 0 here; AndroidX returns a negative number when the transaction was not added to
        /// the back stack.
        /// </summary>
        public int CommitAllowingStateLoss() { var run = actions.ToList(); Host.Ui.Enqueue(() => run.ForEach(a => a())); return 0; }
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>The device asks the user, who grants; the answer reaches the activity on the next turn.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Host.Record("permission asked: " + string.Join(", ", permissions));
            Host.Ui.Enqueue(() =>
            {
                Host.LocationPermissionGranted = true;
                activity.PerformRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Android.Content.PM.Permission.Granted).ToArray());
            });
        }
    }

    public static class NavUtils
    {
        public static void NavigateUpFromSameTask(Activity activity) => Host.NavigateUp(activity);
    }

    public class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();
            public Builder(Context context, string channelId) { notification.ChannelId = channelId; }
            /// <summary>
            /// Icon, colour, auto-cancel and content intent are ignored by this stub, so the
            /// notification keeps only channel, title and text; AndroidX stores all of them.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetColor(int argb) => this;
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetContentIntent(PendingIntent intent) => this;
            public Notification Build() => notification;
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();
        public void Notify(int id, Notification notification) => new NotificationManager().Notify(id, notification);
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// Ignores which permission is asked and answers from the single location flag, unlike
        /// Android, which checks each permission separately.
        /// </summary>
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission)
            => Host.LocationPermissionGranted ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;
    }
}

namespace AndroidX.Core.View
{
    public static class MenuItemCompat
    {
        public const int ShowAsActionIfRoom = 1;
        public const int ShowAsActionCollapseActionView = 8;

        public interface IOnActionExpandListener
        {
            bool OnMenuItemActionExpand(IMenuItem item);
            bool OnMenuItemActionCollapse(IMenuItem item);
        }

        public static void SetShowAsAction(IMenuItem item, int actionEnum) { }
        public static IMenuItem SetActionView(IMenuItem item, Android.Views.View view) { ((Android.Views.MenuItem)item).ActionView = view; return item; }
        public static IMenuItem SetOnActionExpandListener(IMenuItem item, IOnActionExpandListener listener) { ((Android.Views.MenuItem)item).ExpandListener = listener; return item; }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context) { }
        public bool IsOpen { get; private set; }
        /// <summary>
        /// Ignores gravity and only records the drawer as open, unlike AndroidX, which opens the
        /// drawer on that side.
        /// </summary>
        public void OpenDrawer(int gravity) => IsOpen = true;
        public void CloseDrawers() => IsOpen = false;
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context) { }
        public bool Refreshing { get; set; }
        public event EventHandler Refresh;
        internal void PerformRefresh() { Refreshing = true; Refresh?.Invoke(this, EventArgs.Empty); }
    }
}

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup { public RecyclerView(Context context) : base(context) { } }
}

namespace Google.Android.Material.AppBar
{
    public class AppBarLayout : ViewGroup { public AppBarLayout(Context context) : base(context) { } }
}

namespace Google.Android.Material.Navigation
{
    /// <summary>The drawer's navigation view; its menu comes from the layout's app:menu.</summary>
    public class NavigationView : global::Android.Widget.FrameLayout
    {
        public NavigationView(Context context) : base(context) { }
        public global::Android.Views.Menu Menu { get; } = new global::Android.Views.Menu();

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem) { Handled = handled; MenuItem = menuItem; }
            public bool Handled { get; set; }
            public IMenuItem MenuItem { get; }
        }

        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

        internal override void ApplyXml(XElement e)
        {
            var menu = (string)e.Attribute(Host.AppNs + "menu");
            if (menu != null) global::Android.Views.Menu.Inflate(Host.Res.Ref(menu), Menu, Context);
        }

        internal void Select(int itemId)
        {
            var item = Menu.FindItem(itemId) ?? throw new ArgumentException("the drawer has no item " + Host.Res.Name(itemId));
            NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(true, item));
        }
    }
}
