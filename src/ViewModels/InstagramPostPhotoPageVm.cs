/*
 * Runs the flow for posting a photo to Instagram, driven by messages from InstagramPostPhotoPage.
 * A PostPhoto message checks or requests storage permission, then offers posting with or without a
 * URL. On Android the user picks a file first, and the code waits until App.IsAppRunning before
 * going on. The URL branch prompts for a link and copies text built from it to the clipboard; both
 * branches show an alert, log an analytics event, then share the picked image on Android or open
 * the camera elsewhere. The static IsPickingFile flag blocks a second flow while one is active,
 * and PostPhotoDone and the finally block clear it.
 */
using Datacollector.Insta.DataSource.Utils;
using Instagram.Api.Private.Client;
using Newtonsoft.Json;
using TelraRo.Services.Interfaces;
using TelraRo.Views;
using System;
using System.Threading.Tasks;
using UniMvvm.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace TelraRo.ViewModels
{
    public class InstagramPostPhotoPageVm : ViewModelBase
    {
        #region constructor
        /// <summary>
        /// Static, so one flag is shared by every instance of this view model and by all of their
        /// subscriptions.
        /// </summary>
        static bool IsPickingFile;

        public InstagramPostPhotoPageVm()
        {
            MessagingCenter.Subscribe<InstagramPostPhotoPage>(this, "PostPhotoDone", (page) => {
                IsPickingFile = false;
            });
            MessagingCenter.Subscribe<InstagramPostPhotoPage, string>(this, "PostPhoto", async (page,s) =>
            {
                // The early return still passes through the finally, which clears the flag and
                // changes the tab.
                if (IsPickingFile)
                    return;
                try
                {
                    var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                    if (status != PermissionStatus.Granted)
                    {
                        var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                        // Status is only replaced when the result has a Storage entry; otherwise
                        // it stays not granted and the denied alert is shown.
                        if (results.ContainsKey(Permission.Storage))
                            status = results[Permission.Storage];
                    }

                    if (status == PermissionStatus.Granted)
                    {

                        const string postWithUrlCommand = "Post With Url";
                        const string postWithoutUrlCommand = "Post Without Url";

                        var action = await DialogService.GetInstance()?.ActionSheetAsync("", "Cancel", "", null,
                            postWithUrlCommand, postWithoutUrlCommand);
                        // Choosing Cancel matches neither option, so nothing is posted and only
                        // the finally runs.
                        if (action.Equals(postWithUrlCommand))
                        {

                            IsPickingFile = true;
                            var fileName = "";
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                var fileData = await CrossFilePicker.Current.PickFile();
                                fileName = fileData?.FilePath;

                                // Cancelling the picker ends the flow here; the finally still
                                // resets the flag and changes tab.
                                if (string.IsNullOrEmpty(fileName))
                                {
                                    return;
                                }
                                // Polls every 500 ms until App.IsAppRunning is true before showing
                                // the URL prompt.
                                while (!App.IsAppRunning)
                                    await Task.Delay(500);
                            }

                            var input = await DialogService.GetInstance().PromptAsync(new PromptConfig()
                            {
                                InputType = InputType.Default,
                                Title = "Enter Your Url"
                            });
                            // On cancel the method returns before this point and the flag is
                            // cleared in the finally.
                            if (!input.Ok)
                                return;
                            IsPickingFile = false;

                            var repostUrl = input.Text;

                            if (!repostUrl.StartsWith("http"))
                                repostUrl = "http://" + repostUrl;

                            await Clipboard.SetTextAsync(Settings.InstagramPostWithUrl(repostUrl));
                            await DialogService.ShowAlertAsync(Settings.RepostMessage(), "", "Open Instagram");
                            Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent(
                                "insta_new_post_with_url",
                                "with_url",
                                "true");
                            // fileName is only set on Android, so other platforms open the camera
                            // instead of sharing a file.
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                Xamarin.Forms.DependencyService.Get<IInstagramRepostService>().ShareImage(fileName, "", instaDirect:false);
                            }
                            else
                                Xamarin.Forms.DependencyService.Get<IInstagramRepostService>().OpenCamera();
                        }
                        else if (action.Equals(postWithoutUrlCommand))
                        {
                            IsPickingFile = true;
                            FileData fileData = null;
                            // On other platforms no file is picked and fileData stays null; it is
                            // only read in the Android branch below.
                            if (Device.RuntimePlatform == Device.Android)
                            {
                                fileData = await CrossFilePicker.Current.PickFile();
                                if (fileData == null)
                                    return;
                            }
                            // Runs on every platform, polling every 500 ms until the app reports
                            // it is running.
                            while (!App.IsAppRunning)
                                await Task.Delay(500);

                            IsPickingFile = false;
                            await DialogService.ShowAlertAsync("Post your photo on Instagram", "",
                                "Open Instagram");
                            Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent(
                                "insta_new_post",
                                "with_url",
                                "false");
                            if (Device.RuntimePlatform == Device.Android)
                                Xamarin.Forms.DependencyService.Get<IInstagramRepostService>().ShareImage(fileData.FilePath, "", instaDirect:false);
                            else
                                Xamarin.Forms.DependencyService.Get<IInstagramRepostService>().OpenCamera();
                        }
                    }
                    else
                    {
                        await DialogService.ShowAlertAsync(
                            "Storage Access is Denied!", 
                            "Can not continue, try again.",
                            "OK");
                    }
                }
                catch (Exception e) { }
                finally
                {
                    // Runs on every exit from the try, including cancellations and early returns,
                    // so the flag is cleared and the page, if given, switches tab.
                    IsPickingFile = false;
                    page?.ChangeTab();
                }
            });
        }
        #endregion
    }
}
