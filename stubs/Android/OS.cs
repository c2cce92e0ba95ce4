// Stand-in for Mono.Android's Android.OS, Android.Net, Android.Runtime, Android.Provider, Android.Manifest
// and Android.Resource; Build and Environment answer from the device settings of AndroidHost.Host.
using System;
using AndroidHost;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public enum BuildVersionCodes
    {
        M = 23,
        N = 24,
        O = 26
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Only M, N and O are named in this enum, unlike Mono.Android's, which names each
            /// level, so other Api values stay bare numbers.
            /// </summary>
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Host.Api;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string MediaMounted = "mounted";

        public static string ExternalStorageState => Host.MediaMounted ? MediaMounted : "unmounted";
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string uri;

        Uri(string uri)
        {
            this.uri = uri;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            // The path goes in unescaped, whereas Android's Uri.fromFile percent-encodes
            // characters such as spaces.
            return new Uri("file://" + file.AbsolutePath);
        }

        public override string ToString()
        {
            return uri;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>Resource ids of libraries are fixed here, so there is nothing to update.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionManageUnknownAppSources = "android.settings.MANAGE_UNKNOWN_APP_SOURCES";
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public static class Resource
    {
        public static class Drawable
        {
            public const int IcDialogInfo = 17301659;
        }
    }
}
