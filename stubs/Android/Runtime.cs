// Stand-in for Mono.Android's Android.Manifest, Android.Runtime, Android.Util, Android.Widget (Toast) and Android.Bluetooth.
using System;
using Android.Content;
using Stubs;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string Camera = "android.permission.CAMERA";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>Android maps library resource ids here; there are no library resources in this build.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>Writes to stderr (logcat's stand-in), out of the Host's screen.</summary>
        public static int Debug(string tag, string msg)
        {
            var line = "D/" + tag + ": " + msg;
            Console.Error.WriteLine(line);
            return line.Length;
        }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0
    }

    public class Toast
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        /// <summary>
        /// The context and duration are ignored; Show prints the text at once instead of showing it
        /// on screen for a while.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show()
        {
            HostLink.Print("Toast: " + _text);
        }

        /// <summary>A printed line cannot be taken back.</summary>
        public void Cancel()
        {
        }
    }
}

namespace Android.Bluetooth
{
    public sealed class BluetoothAdapter
    {
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
    }
}
