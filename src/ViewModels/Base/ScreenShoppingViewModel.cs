/*
 * View-model base for image-search shopping results: finding similar items, saving a liked item,
 * opening a result's destination and sharing it. Each command wraps a public static async method,
 * so other code can call the same actions without a command. Those static methods use navigation
 * and dialog services held in static fields. The fields are filled by the constructor, so an
 * instance has to be built before the static methods are called. Display width follows the same
 * single-handler, MessagingCenter pattern as the feed view model.
 */
using Instagram.Api.Private.Exceptions;
using Plugin.Share;
using Plugin.Share.Abstractions;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using UniMvvm.Services.Interfaces;
using UniMvvm.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using TelraRo.ViewModels;
using TelraRo.Models;
using TelraRo.Models.Backend;
using UniMvvm.Extensions;
using UserDialogs = Acr.UserDialogs.UserDialogs;

namespace TelraRo.ViewModels.Base
{
    public class ScreenShoppingViewModel : ViewModelBase
    {
        static bool Started;
        private double _screenWidth;
        static INavigationService _navigationService;
        static IDialogService _dialogService;
        ICommand _saveLikedItem, _share, _openUrl,_findSimilarItems;

        public ScreenShoppingViewModel()
        {
            // Each new instance overwrites the static services, so the static methods use the
            // services of the most recently built instance.
            _navigationService = NavigationService;
            _dialogService = DialogService;
            // As in Pinn2ViewModel, only the first instance subscribes to display changes and
            // every instance hears the new width through MessagingCenter.
            if (!Started)
            {
                DeviceDisplay.MainDisplayInfoChanged += (sender, args) =>
                {
                    MessagingCenter.Send(Application.Current, "ScreenShopping-DisplayWidth", args.DisplayInfo.Width);
                };
                Started = true;
            }
            MessagingCenter.Subscribe<Application, double>(this, "ScreenShopping-DisplayWidth", (sender, width) => ScreenWidth = width);

            ScreenWidth = DeviceDisplay.MainDisplayInfo.Width;
        }
        public double ScreenWidth { get => _screenWidth; set { _screenWidth = value; RaisePropertyChanged(() => ScreenWidth); } }

        public ICommand FindSimilarItems => _findSimilarItems ?? (_findSimilarItems = new Command(async o =>
        {
            await FindSimilarItemsAsync(o);
        }));
        public static async Task FindSimilarItemsAsync(object o)
        {
            var item = o as ImageSearchResponseResult;
            // A null item, or one without metadata, shows an alert instead of navigating.
            if (item?.Metadata!=null)
            {
                await _navigationService.NavigateToAsync<SimilarImagesPageVm>(item.Metadata.SavedUrl);
            }
            else
            {
                await _dialogService.ShowAlertAsync("This item is not available now",Settings.BrandName(),"Ok");
            }
        }
        public ICommand SaveLikedItem => _saveLikedItem ?? (_saveLikedItem = new Command(async o =>
        {
            await SaveLikedItemAsync(o);
        }));
        public static async Task SaveLikedItemAsync(object o)
        {
            var item = o as ImageSearchResponseResult;
            // The parameter has to be an ImageSearchResponseResult; its metadata becomes the
            // stored liked item. The toast appears only after the save has completed.
            await App.Database.SaveLikedItemAsync(new LikedItems(item.Metadata));
            _dialogService.GetInstance().Toast("Added to liked items", TimeSpan.FromSeconds(3));
        }
        public ICommand OpenUrl => _openUrl ?? (_openUrl = new Command(async o =>
        {
            await OpenUrlAsync(o);
        }));
        public static async Task OpenUrlAsync(object o)
        {
            // The parameter has to be an ImageSearchResponseResult with metadata; its destination
            // URL opens in the external browser.
            await Browser.OpenAsync((o as ImageSearchResponseResult).Metadata.DestUrl, BrowserLaunchMode.External);


        }
        public static async Task OpenUrlDirectlyAsync(object o)
        {
            // A parameter that is not a string turns into null before it is passed to the browser.
            await Browser.OpenAsync(o as string, BrowserLaunchMode.External);
        }
        public ICommand Share => _share ?? (_share = new Command(async o =>
        {
            await ShareAsync(o);
        }));
        public static async Task ShareAsync(object o)
        {
            var item = o as ImageSearchResponseResult;
            // Shares the metadata title and destination URL with empty text; the parameter has to
            // be an ImageSearchResponseResult with metadata.
            await CrossShare.Current.Share(new ShareMessage
            {
                Title = item.Metadata.Title,
                Text = "",
                Url = item.Metadata.DestUrl
            });
        }
    }
}
