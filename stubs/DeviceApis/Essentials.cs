// Stand-in for Xamarin.Essentials (the phone's device APIs) on the console phone: secure storage
// and version tracking persist in one JSON file in the phone's data folder, the clipboard keeps
// its text, browser and map launches are printed on the screen, the display has a fixed
// width of 1080, there is no last known location, and distances are great-circle distances.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using DeviceApis;

namespace Xamarin.Essentials
{
    class PhoneStoreData
    {
        public Dictionary<string, string> SecureStorage { get; set; } = new Dictionary<string, string>();
        public int Launches { get; set; }
    }

    // The one file behind SecureStorage and VersionTracking. The first use of a data folder in a
    // process records a launch there; the path is looked up on every call.
    static class PhoneStore
    {
        static readonly object Gate = new object();
        static readonly Dictionary<string, bool> FirstLaunch = new Dictionary<string, bool>();

        static string FilePath => Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
            "phone", "essentials.json");

        public static T Use<T>(Func<PhoneStoreData, T> action, bool write)
        {
            lock (Gate)
            {
                var path = FilePath;
                var data = File.Exists(path)
                    ? JsonSerializer.Deserialize<PhoneStoreData>(File.ReadAllText(path)) ?? new PhoneStoreData()
                    : new PhoneStoreData();
                if (!FirstLaunch.ContainsKey(path))
                {
                    FirstLaunch[path] = data.Launches == 0;
                    data.Launches++;
                    write = true;
                }
                var result = action(data);
                if (write)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
                }
                return result;
            }
        }

        public static bool IsFirstLaunch => Use(d => FirstLaunch[FilePath], false);
    }

    public static class SecureStorage
    {
        public static Task<string> GetAsync(string key) =>
            Task.FromResult(PhoneStore.Use(d => d.SecureStorage.TryGetValue(key, out var v) ? v : null, false));

        /// <summary>
        /// Values are written as plain text into the JSON file, whereas Xamarin.Essentials keeps
        /// them encrypted with the platform's secure key store.
        /// </summary>
        public static Task SetAsync(string key, string value) =>
            Task.FromResult(PhoneStore.Use(d => d.SecureStorage[key] = value, true));
    }

    public static class VersionTracking
    {
        public static bool IsFirstLaunchEver => PhoneStore.IsFirstLaunch;
    }

    public static class Clipboard
    {
        static string text;

        public static Task SetTextAsync(string value)
        {
            text = value;
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync() => Task.FromResult(text);
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        /// <summary>
        /// The launchMode argument is ignored here, whereas Xamarin.Essentials uses it to open
        /// either an in-app browser or an external one.
        /// </summary>
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            Screen.Current?.Print("[browser] " + uri);
            return Task.CompletedTask;
        }
    }

    public enum NavigationMode
    {
        Default
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            Screen.Current?.Print(string.Format(CultureInfo.InvariantCulture, "[map] {0},{1} {2}",
                location.Latitude, location.Longitude, options?.Name).TrimEnd());
            return Task.CompletedTask;
        }
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width) => Width = width;

        public double Width { get; }
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfoChangedEventArgs(DisplayInfo displayInfo) => DisplayInfo = displayInfo;

        public DisplayInfo DisplayInfo { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080);

        // The phone's display never changes.
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) =>
            Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
    }

    public static class Geolocation
    {
        // The phone has no location fix.
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult<Location>(null);
    }

    public enum DistanceUnits
    {
        Kilometers
    }

    public class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        // Haversine distance on a sphere of the Earth's mean radius.
        public double CalculateDistance(double latitude, double longitude, DistanceUnits units)
        {
            double Rad(double deg) => deg * Math.PI / 180;
            var dLat = Rad(latitude - Latitude);
            var dLon = Rad(longitude - Longitude);
            var a = Math.Pow(Math.Sin(dLat / 2), 2) +
                    Math.Cos(Rad(Latitude)) * Math.Cos(Rad(latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            // The units argument is ignored and the result is always in kilometres, whereas
            // Xamarin.Essentials can also return miles.
            return 6371.0 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}
