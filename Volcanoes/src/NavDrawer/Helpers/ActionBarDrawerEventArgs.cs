/*
 * Event data for a drawer: the drawer view, how far it has slid, and its new state.
 */
using Android.Views;
using System;

namespace NavDrawer.Helpers
{
    public class ActionBarDrawerEventArgs : EventArgs
    {
        public View DrawerView { get; set; }
        public float SlideOffset { get; set; }
        public int NewState { get; set; }
    }
}
