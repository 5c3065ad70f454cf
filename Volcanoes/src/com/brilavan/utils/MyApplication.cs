/*
 * Keeps the application context in a static field when the app is created, so helpers can reach
 * system services without an activity. AppContext is null until OnCreate has run.
 */
using System;

using Android.App;
using Android.Runtime;
using Android.Content;

namespace com.brilavan.utils
{
    public class MyApplication : Application
    {
        private static Context _context;

        /// <summary>
        /// Android uses this constructor to create the managed object for an existing Java
        /// instance.
        /// </summary>
        public MyApplication(IntPtr ptr, JniHandleOwnership ownership) : base(ptr, ownership)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            _context = ApplicationContext;
        }

        public static Context AppContext
        {
            get { return _context; }
        }
    }
}
