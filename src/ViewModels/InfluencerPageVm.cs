/*
 * Drives the influencer home screen. It exposes commands that navigate to the post-listing,
 * listed-items and toolbox pages, and commands that share or open the user's storefront link. Init
 * runs from the constructor without being awaited, and it loads the saved auth and the user's
 * Instagram profile. Until Init finishes, Auth is null, which is why the storefront commands check
 * Auth?.FirstStore before using it.
 */
using System;
using System.Windows.Input;
using Acr.UserDialogs;
using Datacollector.Insta;
using Instagram.Api.Private.Client;
using Instagram.Api.Private.Client.Posts;
using TelraRo.Models.Backend;
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels.Base;
using Plugin.Share;
using Plugin.Share.Abstractions;
using UniMvvm.ViewModels.Base;
using UniMvvm.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraRo.ViewModels
{
    public class InfluencerPageVm : ViewModelBase
    {
        private AuthResponse _authResponse;
        private IEngine instagram;
        private User _profile;

        private ICommand _listItems = null;
        private ICommand _listedItems = null;
        private ICommand _openToolBox = null;
        private ICommand _socialFab = null;
        private ICommand _openStorefront = null;
        private ICommand _shareStorefront = null;

        public ICommand OpenListItems => _listItems ?? (_listItems = new Command(async () =>
        {
            await NavigationService.NavigateToAsync<InfluencerListPageVm>();
        }));

        public ICommand OpenListedItems => _listedItems ?? (_listedItems = new Command(async () =>
        {
            await NavigationService.NavigateToAsync<InfluencerListedItemsPageVm>();
        }));
        public ICommand OpenSocialFab => _socialFab ?? (_socialFab = new Command(async () =>
        {
            await DialogService.ShowAlertAsync("Coming Soon!", Settings.BrandName(), "ok");
        }));

        public ICommand ShareStoreFront => _shareStorefront ?? (_shareStorefront = new Command(async () =>
        {
            // Sharing is skipped silently on platforms without share support, or without a store.
            if (CrossShare.IsSupported && !string.IsNullOrWhiteSpace(Auth?.FirstStore))
            {
                // Only the Url carries content; the title and text are empty.
                await CrossShare.Current.Share(new ShareMessage
                {
                    Title = "",
                    Text = "",
                    Url = Auth.FirstStore
                });
            }
        }));

        public ICommand OpenToolBox => _openToolBox ?? (_openToolBox = new Command(async () =>
        {
            await NavigationService.NavigateToAsync<GadgetsListPageVm>();
        }));
        public ICommand OpenStoreFront => _openStorefront ?? (_openStorefront = new Command(async () =>
        {
            // No store yet, or Init has not finished.
            if (string.IsNullOrWhiteSpace(Auth?.FirstStore)) return;
            await Browser.OpenAsync(Auth.FirstStore.StartsWith("http") ? Auth.FirstStore : "http://" + Auth.FirstStore);
        }));


        public User User
        {
            get
            {
                return _profile;
            }
            set
            {
                _profile = value;
                RaisePropertyChanged(() => User);
            }
        }

        public AuthResponse Auth
        {
            get
            {
                return _authResponse;
            }
            set
            {
                _authResponse = value;
                RaisePropertyChanged(() => Auth);
            }
        }

        public InfluencerPageVm(IEngine engine)
        {
            instagram = engine;
            Init();
        }

        async void Init()
        {

            var auth = await Settings.GetAuth();

            // Fetches the profile of the engine's own user ID for the User binding.
            var res = await instagram.GetByUserId(instagram.GetMyUserId());

            User = res.User;

            // When a store exists, the first entry of Stores is replaced with FirstStore prefixed
            // by the storefront host. This happens before Auth is assigned, so bindings see only
            // the rewritten value.
            if (!string.IsNullOrWhiteSpace(auth?.FirstStore))
                auth.Stores[0] = "torvavia.example/" + auth.FirstStore;

            Auth = auth;
        }
    }
}
