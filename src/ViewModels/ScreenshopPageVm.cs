/*
 * Backs the start screen, where the user picks an image to search from: a recent screenshot, a
 * gallery photo or Instagram content. Init requests storage permission, resolves the platform
 * screenshots folder through ISpecialFolders and fills Screenshots. The screenshot and gallery
 * commands both navigate to the image editor with a file path. The Instagram command either starts
 * the sign-in flow or, when a password is stored, applies the stored credentials and opens the
 * main tabbed page.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using TelraRo.Models;
using TelraRo.Models.Backend;
using TelraRo.Services;
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels.Base;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using UniMvvm.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Datacollector.Insta;
using System.Threading.Tasks;


namespace TelraRo.ViewModels
{
    public class ScreenshopPageVm : ViewModelBase
    {
        /// <summary>
        /// Static, so the Instagram explanation alert is shown at most once per process run, across
        /// all instances.
        /// </summary>
        private static bool showedTutorial = false;
        private string screenshotsDirectory;

        public ScreenshopPageVm()
        {
        }

        /// <summary>
        /// async void, so callers cannot await it, and any exception ends Init silently and leaves
        /// Screenshots as it was. The directory is read again after the permission request, so the
        /// listing uses the path resolved after access was asked for.
        /// </summary>
        public async void Init()
        {
            screenshotsDirectory =
                DependencyService.Get<ISpecialFolders>().ScreenshotsDirectoryPath();
            try
            {
                await GetPermission();
                screenshotsDirectory =
                    DependencyService.Get<ISpecialFolders>().ScreenshotsDirectoryPath();
                await UpdateScreenshots();
            }
            catch (Exception)
            {
            }
        }

        public ObservableRangeCollection<string> Screenshots { get; set; }

        /// <summary>
        /// The result of the request itself is not used; only the status checked afterwards
        /// decides. If storage is still denied, the app is closed through the platform
        /// ICloseApplication service.
        /// </summary>
        public async Task GetPermission()
        {
            var status = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
            if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage) ==
                PermissionStatus.Denied)
            {
                DependencyService.Get<ICloseApplication>().CloseApplication();
            }
        }

        private ICommand _SelectImage;

        public ICommand SelectImage => _SelectImage ?? (_SelectImage = new Command(ChooseImage));

        private ICommand _OpenScreenShot;

        public ICommand OpenScreenShot =>
            _OpenScreenShot ?? (_OpenScreenShot = new Command(OpenByScreenShot));


        private async void OpenByScreenShot(object o)
        {
            await NavigationService.NavigateToAsync<ImageEditorPageVm>(o);
        }


        private ICommand _ConnectToInstagram;

        public ICommand ConnectToInstagram =>
            _ConnectToInstagram ?? (_ConnectToInstagram = new Command(NavigateToInstaApp));

        /// <summary>
        /// A missing, blank or literal "(null)" stored password counts as not connected: the
        /// explanation alert may show, and then the sign-in page opens. Otherwise, both stored
        /// credentials are given to a new Engine through SetGlobalAuth before the main tabbed page
        /// opens.
        /// </summary>
        private async void NavigateToInstaApp()
        {
            var password = await SecureStorage.GetAsync("instaPassword");
            if (string.IsNullOrWhiteSpace(password) || password == "(null)")
            {
                if (!showedTutorial)
                {
                    await DialogService.ShowAlertAsync(
                        $"Connect your Instagram content to the web to search items, screenshop the posts, download , repost and many more extra feautures",
                        Settings.BrandName(), "OK");
                    showedTutorial = true;
                }

                await NavigationService.NavigateToAsync<InstagramAuthPageVm>();
            }
            else
            {
                Engine ig = new Engine();
                var username = await SecureStorage.GetAsync("instaUsername");
                password = await SecureStorage.GetAsync("instaPassword");
                ig.SetGlobalAuth(username, password);
                await NavigationService.NavigateToAsync<MainTabbedPageVm>();
            }
        }

        /// <summary>
        /// Picking only proceeds when storage is granted. A cancelled pick (a null file or an empty
        /// path) returns quietly, and any exception shows a generic alert.
        /// </summary>
        private async void ChooseImage()
        {
            try
            {
                var status = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                if (await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage) ==
                    PermissionStatus.Granted)
                {
                    await CrossMedia.Current.Initialize();
                    var file = await CrossMedia.Current.PickPhotoAsync();
                    if (file == null || string.IsNullOrWhiteSpace(file?.Path)) return;
                    await NavigationService.NavigateToAsync<ImageEditorPageVm>(file.Path);
                }
            }
            catch (Exception e)
            {
                await DialogService.ShowAlertAsync("something went wrong", Settings.BrandName(), "OK");
            }
        }

        /// <summary>
        /// Lists the folder's files on a background thread and keeps names ending in png or jpg,
        /// ignoring case. It then reverses the order GetFiles returned and takes at most 22. A
        /// blank directory or an empty result leaves the existing collection untouched.
        /// </summary>
        private async Task UpdateScreenshots()
        {
            if (string.IsNullOrWhiteSpace(screenshotsDirectory)) return;
            var screenshots = await System.Threading.Tasks.Task.Run(() =>
            {
                return DependencyService.Get<ISpecialFolders>().GetFiles(screenshotsDirectory)
                    .Where(a => a.EndsWith("png", StringComparison.InvariantCultureIgnoreCase) ||
                                a.EndsWith("jpg", StringComparison.InvariantCultureIgnoreCase)).Reverse().Take(22);
            });
            if (screenshots == null || !screenshots.Any()) return;
            // Screenshots is replaced rather than cleared, so the property-changed notification
            // below is needed for the view to rebind.
            Screenshots = new ObservableRangeCollection<string>();

            Screenshots.AddRange(screenshots, NotifyCollectionChangedAction.Add);
            RaisePropertyChanged(() => Screenshots);
        }
    }
}
