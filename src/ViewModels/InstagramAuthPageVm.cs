/*
 * Drives a sign-in screen: it holds the entered username and password, exposes commands that
 * either open fixed web pages in the system browser or run the sign-in, and tracks progress flags
 * the view binds to. SignIn runs SignInInstagram, which authenticates the injected engine on a
 * worker thread, then marks the view model connected, saves both credentials to SecureStorage,
 * authenticates a second, newly built Engine and navigates to the main tabbed page. Progress is
 * announced to other listeners through ActivateLoading and ActivateInstaLoading messages on
 * MessagingCenter, and a storage permission check runs after the sign-in attempt has finished.
 */
using Datacollector.Insta;
using Instagram.Api.Private.Client;
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels.Base;
using TelraRo.Views;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraRo.ViewModels
{
    public class InstagramAuthPageVm : Pinn2ViewModel
    {
        /// <summary>
        /// Engine injected through the constructor; its SetGlobalAuth call decides whether sign-in
        /// succeeds or lands in the LoginFailed handler.
        /// </summary>
        IEngine instaApi;
        string _username;
        string _password;
        public ICommand _signIn, _signup, _forgotPassword,_openPrivacyPolicy,_openTermsOfService;
        public ICommand _showTutorial;
        private bool _connected;
        bool _connecting;
        IBackend backend;
        public bool Connecting
        {
            get => _connecting;
            set
            {
                _connecting = value;
                RaisePropertyChanged(() => Connecting);
            }
        }
        public string UserName
        {
            get => _username;
            set
            {
                _username = value;
                RaisePropertyChanged(() => UserName);
            }
        }
        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }
        /// <summary>
        /// Setting Connected also sets NotConnected to the opposite value and raises change
        /// notifications for both, so the view can bind to either one.
        /// </summary>
        public bool Connected
        {
            get => _connected;
            set
            {
                _connected = value;
                RaisePropertyChanged(() => Connected);
                NotConnected = !value;
                RaisePropertyChanged(() => NotConnected);
            }
        }

        /// <summary>
        /// Starts true in the constructor and is kept in step only by the Connected setter; its own
        /// setter raises no notification.
        /// </summary>
        public bool NotConnected { get; set; }

        /// <summary>
        /// Each command is built on first access and cached in its backing field, so bindings get
        /// the same instance every time.
        /// </summary>
        public ICommand ShowTutorial => _showTutorial ?? (_showTutorial = new Command(async () =>
         {
             await Browser.OpenAsync(Settings.AppUrl(), BrowserLaunchMode.SystemPreferred);
         }));
        public ICommand SignIn => _signIn ?? (_signIn = new Command(SignInInstagram));
        public ICommand SignUp => _signup ?? (_signup = new Command(async () =>
        {
            await Browser.OpenAsync("https://www.instagram.com/", BrowserLaunchMode.SystemPreferred);
        }));
        
        public ICommand OpenTermsOfService => _openTermsOfService ?? (_openTermsOfService = new Command(async () =>
         {
             await Browser.OpenAsync(Settings.TermsOfService(), BrowserLaunchMode.SystemPreferred);
         }));
        public ICommand OpenPrivacyPolicy => _openPrivacyPolicy ?? (_openPrivacyPolicy = new Command(async () =>
        {
            await Browser.OpenAsync(Settings.PrivacyPolicy(), BrowserLaunchMode.SystemPreferred);
        }));
        public ICommand ForgotPassword => _forgotPassword ?? (_forgotPassword = new Command(async () =>
         {
             await Browser.OpenAsync("https://www.instagram.com/accounts/password/reset/", BrowserLaunchMode.SystemPreferred);
         }));
        public InstagramAuthPageVm(IEngine engine,IBackend backend)
        {
            NotConnected = true;
            this.backend = backend;
            instaApi = engine;
        }
        /// <summary>
        /// A blank or whitespace-only username or password makes the command return at once, with
        /// no message and no state change.
        /// </summary>
        async void SignInInstagram()
        {
            if (!string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password))
            {
                await Task.Delay(500);
                MessagingCenter.Send(this, "ActivateLoading", true);
                IsBusy = true;
                Connecting = true;
                try
                {

                    // SetGlobalAuth runs on a thread-pool thread so the UI thread stays free; a
                    // LoginFailed it throws comes back through the await into the first catch.
                    await Task.Run(() =>
                    {
                        instaApi.SetGlobalAuth(UserName, Password);
                    });
                    // Connected is set only after authentication returns, so the general catch can
                    // tell a credential failure (false) from a later failure in storing, the
                    // second engine or navigation (true).
                    Connected = true;
                    MessagingCenter.Send(this, "ActivateInstaLoading", true);
                    await SecureStorage.SetAsync("instaUsername", UserName);
                    await SecureStorage.SetAsync("instaPassword", Password);
                    // A separate Engine instance is authenticated with the same credentials; it is
                    // independent of the injected instaApi.
                    var engine = new Engine();
                    engine.SetGlobalAuth(UserName, Password);
                    await NavigationService.NavigateToAsync<MainTabbedPageVm>();
                }
                catch (LoginFailed ex)
                {
                    await DialogService.ShowAlertAsync("Username or password is wrong " + Settings.BrandName() + " and login again!", Settings.BrandName(), "Ok");
                }
                catch (Exception ex)
                {
                    // Connected means the sign-in worked and storing or opening the tabs failed.
                    await DialogService.ShowAlertAsync(Connected ? "something went wrong" : "Username or password is wrong", "", "Ok");
                    Connected = false;
                }
                // These run after success or after either caught failure, clearing the busy flags
                // and sending ActivateLoading false to pair with the true sent before the attempt.
                Connecting = false;
                IsBusy = false;
                MessagingCenter.Send(this, "ActivateLoading", false);


                // Storage permission is checked and, when not granted, requested; any exception
                // from the permission plugin is caught here and ignored, so it cannot change the
                // sign-in outcome.
                try
                {
                    var storageCheck = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                    if (storageCheck != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        var resultStorage = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionsAsync(Plugin.Permissions.Abstractions.Permission.Storage);
                        if (resultStorage.ContainsKey(Plugin.Permissions.Abstractions.Permission.Storage))
                        {
                            var storageStatus = resultStorage[Plugin.Permissions.Abstractions.Permission.Storage];
                        }
                    }
                }
                catch (Exception e)
                {

                }
            }
        }

        /// <summary>
        /// Fetches the user's collections and then the posts of at most the first ten, one request
        /// per collection in order.
        /// </summary>
        async Task LoadInstaData()
        {
            var save = await instaApi.GetUserCollections();
            var id = instaApi.GetMyUserId();
            foreach (var item in save.Items.Take(10))
            {
                var posts = await instaApi.GetCollectionPosts(item.CollectionId);
            }
        }
    }
}
