/*
 * Declares the delegate type for action bar drawer change events, which receives the sender and an
 * ActionBarDrawerEventArgs.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Math = System.Math;

namespace NavDrawer.Helpers
{
    public delegate void ActionBarDrawerChangedEventHandler(object s, ActionBarDrawerEventArgs e);
}
