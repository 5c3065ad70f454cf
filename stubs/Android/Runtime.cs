// Stand-in for Android.Runtime, Android.OS, Android.Util, Android.Text and the framework's R: the
// small platform types the app touches.
using System;
using System.Collections.Generic;
using Android.StandIn;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    /// <summary>Library ids keep the values their designer gives them here.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
        }
    }

    public sealed partial class Resource
    {
        public sealed class Id
        {
            public const int Home = 16908332;
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { Lollipop = 21, O = 26, Tiramisu = 33 }

    public static class Build
    {
        public static string Model => "StandIn Device";

        public static class VERSION
        {
            /// <summary>
            /// Release and SdkInt are fixed at 13 and Tiramisu here, while a device reports the
            /// version it runs.
            /// </summary>
            public static string Release => "13";
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public class Bundle : Java.Lang.Object
    {
    }

    public class Vibrator : Java.Lang.Object
    {
        public void Vibrate(long milliseconds) => Host.Record("vibrate " + milliseconds + " ms");
    }

    public interface IBinder { }

    internal sealed class WindowToken : IBinder { }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// Writes to standard error instead of logcat and returns 0, whereas Android's Log.Info
        /// returns the number of bytes written.
        /// </summary>
        public static int Info(string tag, string message) { Console.Error.WriteLine("I/" + tag + ": " + message); return 0; }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        ClassNumber = 2,
        NumberFlagSigned = 4096,
        NumberFlagDecimal = 8192,
        TextFlagNoSuggestions = 524288
    }
}

namespace Android.Database
{
    public class ContentObserver : Java.Lang.Object { }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object { }
}
