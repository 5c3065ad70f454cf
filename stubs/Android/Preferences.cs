// Stand-in for Android.Preferences: a preference screen built from the app's res/xml, with values
// kept in the default shared preferences.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.StandIn;

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => SharedPreferences.Get(Host.PackageName + "_preferences");
    }

    public class Preference : Java.Lang.Object
    {
        public string Key { get; internal set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        public IOnPreferenceChangeListener OnPreferenceChangeListener { get; set; }
        public event EventHandler<PreferenceChangeEventArgs> PreferenceChange;
        public event EventHandler<PreferenceClickEventArgs> PreferenceClick;
        internal object DefaultValue;
        internal static SharedPreferences Store => SharedPreferences.Get(Host.PackageName + "_preferences");

        public interface IOnPreferenceChangeListener
        {
            bool OnPreferenceChange(Preference preference, Java.Lang.Object newValue);
        }

        public class PreferenceChangeEventArgs : EventArgs
        {
            public PreferenceChangeEventArgs(bool handled, Preference preference, Java.Lang.Object newValue) { Handled = handled; Preference = preference; NewValue = newValue; }
            public bool Handled { get; set; }
            public Preference Preference { get; }
            public Java.Lang.Object NewValue { get; }
        }

        public class PreferenceClickEventArgs : EventArgs
        {
            public PreferenceClickEventArgs(bool handled, Preference preference) { Handled = handled; Preference = preference; }
            public bool Handled { get; set; }
            public Preference Preference { get; }
        }

        public void SetDefaultValue(Java.Lang.Object defaultValue) => DefaultValue = defaultValue;

        /// <summary>Asks the listeners, as Android does before it stores a value the user chose.</summary>
        internal bool CallChangeListener(Java.Lang.Object newValue)
        {
            if (OnPreferenceChangeListener != null && !OnPreferenceChangeListener.OnPreferenceChange(this, newValue)) return false;
            var args = new PreferenceChangeEventArgs(true, this, newValue);
            PreferenceChange?.Invoke(this, args);
            return args.Handled;
        }

        internal void PerformClick() => PreferenceClick?.Invoke(this, new PreferenceClickEventArgs(true, this));
        internal virtual void UserSets(string value) => PerformClick();
        internal virtual string Describe() => "";
    }

    public class CheckBoxPreference : Preference
    {
        public bool Checked
        {
            get => Store.GetBoolean(Key, DefaultValue is bool b && b);
            set { Store.PutBoolean(Key, value); Store.Commit(); }
        }

        internal override void UserSets(string value)
        {
            var next = value == null ? !Checked : bool.Parse(value);
            if (CallChangeListener(next)) Checked = next;
        }

        internal override string Describe() => Checked ? "[x]" : "[ ]";
    }

    public class ListPreference : Preference
    {
        public string[] Entries { get; private set; } = new string[0];
        public string[] EntryValues { get; private set; } = new string[0];
        public void SetEntries(string[] entries) => Entries = entries;
        public void SetEntryValues(string[] entryValues) => EntryValues = entryValues;

        public string Value
        {
            // DefaultValue is not consulted here, so an unset list reads null, whereas Android's
            // ListPreference falls back to the preference's default value.
            get => Store.GetString(Key, null);
            set { Store.PutString(Key, value); Store.Commit(); }
        }

        internal override void UserSets(string value)
        {
            if (Entries.Length == 0 || EntryValues.Length == 0) throw new InvalidOperationException("ListPreference requires an entries array and an entryValues array.");
            if (!EntryValues.Contains(value)) throw new ArgumentException(Key + " offers only: " + string.Join(" | ", EntryValues));
            if (CallChangeListener(value)) Value = value;
        }

        internal override string Describe() => "value \"" + Value + "\"" + (Entries.Length > 0 ? " of " + string.Join(" | ", Entries) : "");
    }

    public class PreferenceScreen : Preference
    {
        internal readonly List<Preference> Items = new List<Preference>();
        public bool RemovePreference(Preference preference) => Items.Remove(preference);
    }

    public class PreferenceFragment : Android.App.Fragment
    {
        /// <summary>
        /// A screen exists here before any resource is added, whereas Android's PreferenceFragment
        /// gives a null screen until one is set.
        /// </summary>
        public PreferenceScreen PreferenceScreen { get; private set; } = new PreferenceScreen();

        public void AddPreferencesFromResource(int preferencesResId)
        {
            // The android:defaultValue attribute is not read here, so defaults written in the XML
            // never reach the store, unlike Android's inflater, which applies them.
            foreach (var e in Host.Res.Xml(preferencesResId, "xml").Root.Elements())
            {
                Preference p;
                switch (e.Name.LocalName)
                {
                    case "CheckBoxPreference": p = new CheckBoxPreference(); break;
                    case "ListPreference":
                        p = new ListPreference();
                        ((ListPreference)p).SetEntries(Host.Res.Array((string)e.Attribute(Host.AndroidNs + "entries")));
                        ((ListPreference)p).SetEntryValues(Host.Res.Array((string)e.Attribute(Host.AndroidNs + "entryValues")));
                        break;
                    case "Preference": p = new Preference(); break;
                    // Only three element types inflate in this stub; Android also inflates others,
                    // such as PreferenceCategory or SwitchPreference, which throw here.
                    default: throw new Android.Views.InflateException("Error inflating class " + e.Name.LocalName);
                }
                p.Key = (string)e.Attribute(Host.AndroidNs + "key");
                p.Title = Host.Res.Text((string)e.Attribute(Host.AndroidNs + "title"));
                p.Summary = Host.Res.Text((string)e.Attribute(Host.AndroidNs + "summary"));
                PreferenceScreen.Items.Add(p);
            }
        }

        public Preference FindPreference(string key) => PreferenceScreen.Items.FirstOrDefault(p => p.Key == key);
    }
}
