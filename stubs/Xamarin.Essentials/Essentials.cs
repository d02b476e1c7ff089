// Stand-in for Xamarin.Essentials' platform parts (the served package throws here): preferences, file picker, launcher, device info.
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Newtonsoft.Json.Linq;
using Stubs;

namespace Xamarin.Essentials
{
    /// <summary>Kept in preferences.json beside the app's database (MyDocuments), read at each call.</summary>
    public static class Preferences
    {
        private static readonly object Gate = new object();

        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue);
        public static int Get(string key, int defaultValue) => Read(key, defaultValue);
        public static string Get(string key, string defaultValue) => Read(key, defaultValue);

        public static void Set(string key, bool value) => Write(key, value);
        public static void Set(string key, int value) => Write(key, value);
        public static void Set(string key, string value) => Write(key, value);

        private static string FilePath => Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "preferences.json");

        private static JObject Load() => File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();

        private static T Read<T>(string key, T defaultValue)
        {
            lock (Gate)
            {
                var token = Load()[key];
                return token == null ? defaultValue : token.ToObject<T>();
            }
        }

        private static void Write<T>(string key, T value)
        {
            lock (Gate)
            {
                var all = Load();
                all[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                File.WriteAllText(FilePath, all.ToString());
            }
        }
    }

    public class PickOptions
    {
        public static PickOptions Default => new PickOptions();
    }

    public static class FilePicker
    {
        /// <summary>The Host's answer is the picked path; an empty answer cancels (null).</summary>
        public static async Task<FileResult> PickAsync(PickOptions options = null)
        {
            // Xamarin.Essentials uses the options' file types and title in the system picker, but
            // this stub ignores them.
            var path = await HostLink.Ask("File picker: answer with a path");
            return string.IsNullOrEmpty(path) ? null : new FileResult(path);
        }
    }

    public class FileBase
    {
        public FileBase(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }

        public string FileName => Path.GetFileName(FullPath);

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath)
        {
        }
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath) : base(fullPath)
        {
        }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
        public string Title { get; set; }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            // This stub only prints the URI and opens no app, unlike Xamarin.Essentials.
            HostLink.Print("Launcher: " + uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(OpenFileRequest request)
        {
            HostLink.Print("Launcher: " + request.File.FullPath);
            return Task.CompletedTask;
        }
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Xamarin.Essentials reads Manufacturer and Name from the device and makes them read-only,
        /// but here they are fixed values that anyone can set.
        /// </summary>
        public static string Manufacturer { get; set; } = "CipherLab";
        public static string Name { get; set; } = System.Environment.MachineName;
    }

    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }

        /// <summary>Android would track activity lifecycles here; the Host starts one activity at a time.</summary>
        public static void Init(Application application)
        {
        }
    }

    /// <summary>Only named by an alias in the app.</summary>
    public static class Clipboard
    {
    }
}
