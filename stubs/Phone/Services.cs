// Stand-in for the phone project's platform services (what the Android head registers with
// DependencyService for TelraRo.Services.Interfaces) and for its launch: `new App()`, `open` through
// the app's own NavigationService, the map's info-window tap, the Syncfusion licence notice.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.Licensing;
using TelraRo.Services.Interfaces;
using UniMvvm;
using UniMvvm.Services.Interfaces;
using Xamarin.Forms;

namespace Phone
{
    sealed class PhoneRepost : IInstagramRepostService
    {
        static void Show(string text) => PhoneRunner.Current?.Print("[instagram] " + text);

        public void ShareImage(string path, string mediaId, bool instaDirect) =>
            Show("share " + path + (File.Exists(path) ? " (" + new FileInfo(path).Length + " bytes)" : " (missing)") +
                 (string.IsNullOrEmpty(mediaId) ? "" : " media " + mediaId) + (instaDirect ? " direct" : ""));

        public void OpenCamera() => Show("camera");

        public void OpenPost(string code) => Show("post https://www.instagram.com/p/" + code);

        public void OpenProfile(string username) => Show("profile https://www.instagram.com/" + username);
    }

    // Events go nowhere: nothing on the phone reads them.
    sealed class PhoneAnalytics : IAnalyticsService
    {
        public void LogEvent(string eventName, string parameterName, string value) { }

        public void LogEvent(string eventName, IDictionary<string, string> parameters) { }
    }

    sealed class PhoneClose : ICloseApplication
    {
        public void CloseApplication() => PhoneRunner.Current?.Quit();
    }

    sealed class PhoneFolders : ISpecialFolders
    {
        public string ScreenshotsDirectoryPath()
        {
            var path = Path.Combine(PhoneRunner.DataFolder, "Pictures", "Screenshots");
            Directory.CreateDirectory(path);
            return path;
        }

        public IEnumerable<string> GetFiles(string directory) =>
            Directory.Exists(directory)
                ? Directory.GetFiles(directory).OrderBy(f => File.GetLastWriteTimeUtc(f)).ThenBy(f => f).ToList()
                : new List<string>();
    }

    static class AppGlue
    {
        static bool registered;

        public static void Init()
        {
            if (registered) return;
            registered = true;
            DependencyService.Register<IInstagramRepostService, PhoneRepost>();
            DependencyService.Register<IAnalyticsService, PhoneAnalytics>();
            DependencyService.Register<ICloseApplication, PhoneClose>();
            DependencyService.Register<ISpecialFolders, PhoneFolders>();
            SyncfusionLicenseProvider.UnlicensedNotice += text => PhoneRunner.Current?.Print("[notice] " + text);
        }

        public static Application CreateApp() => new TelraRo.App();

        /// <summary>`open VmName args`: the app's own NavigationService opens the view model's page.</summary>
        public static async void Open(string name, object[] args)
        {
            var type = typeof(TelraRo.App).Assembly.GetTypes()
                .Where(t => t.Name == name && !t.IsAbstract)
                .OrderBy(t => t.Namespace == "TelraRo.ViewModels" ? 0 : 1).FirstOrDefault();
            if (type == null) {
                PhoneRunner.Current?.Print("! open: no view model " + name);
                return;
            }
            try {
                var navigation = (INavigationService)UniMvvmEngine.Resolve(typeof(INavigationService));
                await navigation.NavigateToAsync(type, args);
            } catch (Exception e) {
                PhoneRunner.Current?.Print("! error: " + PhoneRunner.OneLine(e));
            }
        }

        public static void ClickPin(object map, object pin) =>
            ((Xamarin.Forms.GoogleMaps.Map)map).SendInfoWindowClicked((Xamarin.Forms.GoogleMaps.Pin)pin);
    }
}
