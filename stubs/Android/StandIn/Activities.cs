// Stand-in for the Android host: starting activities (or recording intents sent to the other apps installed),
// finishing them, back and up navigation, and the options menu.
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;

namespace Android.StandIn
{
    public static partial class Host
    {
        public static readonly System.Collections.Generic.List<string> IntentsSent = new System.Collections.Generic.List<string>();

        static ActivityAttribute AttributeOf(Type type) => type.GetCustomAttributes(typeof(ActivityAttribute), false).OfType<ActivityAttribute>().FirstOrDefault();

        /// <summary>An intent for an app activity starts it on the next turn; any other goes to another app, if one handles it.</summary>
        public static void StartActivity(Context from, Intent intent)
        {
            if (intent.TargetType == null)
            {
                // As on a phone with this app and the usual ones: a browser, the store and e-mail.
                var scheme = intent.Data?.ToString().Split(':')[0];
                if (intent.Action != Intent.ActionChooser && intent.Action != Intent.ActionSend && scheme != "http" && scheme != "https" && scheme != "market")
                    throw new ActivityNotFoundException("No Activity found to handle " + intent);
                lock (IntentsSent) IntentsSent.Add(intent.ToString());
                return;
            }
            Ui.Enqueue(() =>
            {
                var top = Top;
                if (top != null && top.GetType() == intent.TargetType && AttributeOf(intent.TargetType)?.LaunchMode == Android.Content.PM.LaunchMode.SingleTop)
                {
                    top.Intent = intent;
                    return;
                }
                var activity = (Activity)Activator.CreateInstance(intent.TargetType);
                activity.Intent = intent;
                top?.PerformPause();
                Stack.Add(activity);
                activity.PerformCreate();
                activity.PerformStart();
                activity.PerformResume();
                top?.PerformStop();
            });
        }

        /// <summary>Runs a finished activity's last callbacks and resumes the one below.</summary>
        internal static void Remove(Activity activity)
        {
            activity.PerformPause();
            activity.PerformStop();
            activity.PerformDestroy();
            Stack.Remove(activity);
            lock (Dialogs) Dialogs.RemoveAll(d => d.Owner == activity);
            var next = Top;
            if (next != null && !next.Resumed)
            {
                next.PerformStart();
                next.PerformResume();
            }
        }

        static Type ParentOf(Activity activity)
        {
            var parent = AttributeOf(activity.GetType())?.ParentActivity;
            if (parent != null) return parent;
            var meta = activity.GetType().GetCustomAttributes(typeof(MetaDataAttribute), false).OfType<MetaDataAttribute>()
                .FirstOrDefault(m => m.Name == "android.support.PARENT_ACTIVITY");
            return meta == null ? null : FindAppType(meta.Value);
        }

        /// <summary>Finishes the activities above the parent the activity names, or above the task's root when the parent is not in it.</summary>
        public static void NavigateUp(Activity activity)
        {
            var parent = ParentOf(activity);
            var index = Stack.IndexOf(activity);
            var target = Stack.Take(index).LastOrDefault(a => a.GetType() == parent && !a.IsFinishing) ?? Stack.FirstOrDefault();
            foreach (var a in Stack.Skip(Stack.IndexOf(target) + 1).ToList()) a.Finish();
        }

        /// <summary>The dialogs on screen: those of the activity in front.</summary>
        public static System.Collections.Generic.List<Dialog> Shown { get { lock (Dialogs) return Dialogs.Where(d => d.Owner == null || d.Owner == Top).ToList(); } }

        public static Menu MenuOf(Activity activity)
        {
            if (activity.OptionsMenu == null)
            {
                var menu = new Menu();
                activity.OptionsMenu = menu;
                activity.OnCreateOptionsMenu(menu);
                if (activity.FragmentHost != null)
                    foreach (AndroidX.Fragment.App.Fragment f in activity.FragmentHost.MenuFragments.ToList())
                        f.OnCreateOptionsMenu(menu, activity.MenuInflater);
                activity.OnPrepareOptionsMenu(menu);
            }
            return activity.OptionsMenu;
        }

        /// <summary>As Android dispatches a menu item: the activity, its fragments, then Up for Home.</summary>
        public static void SelectMenuItem(Activity activity, IMenuItem item)
        {
            if (activity.OnOptionsItemSelected(item)) return;
            if (activity.FragmentHost != null)
                foreach (AndroidX.Fragment.App.Fragment f in activity.FragmentHost.MenuFragments.ToList())
                    if (f.OnOptionsItemSelected(item)) return;
            var bar = (activity as AndroidX.AppCompat.App.AppCompatActivity)?.SupportActionBar;
            if (item.ItemId == Android.Resource.Id.Home && bar != null && bar.DisplayHomeAsUp && !activity.IsFinishing)
                NavigateUp(activity);
        }
    }
}
