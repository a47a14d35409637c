/*
 * Signs a user in against the backend and stores the returned authentication. Login checks that
 * both fields are filled and sends the trimmed email and the password through IBackend.Signin. On
 * success, Done saves the auth, pops this page, opens the influencer page and shows a toast.
 * Failures and unsuccessful replies show an alert built from the server's error or message. The
 * sign-up and other link commands either send a MessagingCenter message or open a browser or page.
 */
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels.Base;
using System;
using System.Windows.Input;
using UniMvvm.ViewModels.Base;
using Xamarin.Forms;
using TelraRo.Views;
using System.Threading.Tasks;
using TelraRo.Models.Backend;
using Xamarin.Essentials;
using System.Linq;

namespace TelraRo.ViewModels
{
    public class Pinn2SigninPageVm : ViewModelBase
    {


        string _username, _password;
        public ICommand _signIn;
        public ICommand _signup;
        public ICommand _forgotPassword;
        public ICommand _openPrivacyPolicy;
        public ICommand _openTermsOfService;
        bool _connected = false;
        bool _connecting = false;
        IBackend backend;
        public bool Connecting { get => _connecting; set { _connecting = value; RaisePropertyChanged(() => Connecting); } }
        public string UserName { get => _username; set { _username = value; RaisePropertyChanged(() => UserName); } }
        public string Password { get => _password; set { _password = value; RaisePropertyChanged(() => Password); } }
        /// <summary>
        /// Setting Connected keeps NotConnected as its inverse and raises change notifications for
        /// both.
        /// </summary>
        public bool Connected { get => _connected; set { _connected = value; RaisePropertyChanged(() => Connected); NotConnected = !value; RaisePropertyChanged(() => NotConnected); } }
        public bool NotConnected { get; set; }
        public ICommand SignIn => _signIn ?? (_signIn = new Command(Login));
        public ICommand SignUp => _signup ?? (_signup = new Command(() =>
        {
            // Sends "AuthTabChangetoSignup" with this view model as the sender; no navigation
            // happens here.
            MessagingCenter.Send(this, "AuthTabChangetoSignup");
        }));
        public ICommand OpenTermsOfService => _openTermsOfService ?? (_openTermsOfService = new Command(async () => await Xamarin.Essentials.Browser.OpenAsync(Settings.TermsOfService(), BrowserLaunchMode.SystemPreferred)));
        public ICommand OpenPrivacyPolicy => _openPrivacyPolicy ?? (_openPrivacyPolicy = new Command(async () => await Xamarin.Essentials.Browser.OpenAsync(Settings.PrivacyPolicy(), BrowserLaunchMode.SystemPreferred)));
        public ICommand ForgotPassword => _forgotPassword ?? (_forgotPassword = new Command(async () => await NavigationService.NavigateToAsync<Pinn2RequestResetPasswordPageVm>()));
        public Pinn2SigninPageVm(IBackend backend)
        {
            Init();
            // Set directly, because the auto-property setter does not raise a change notification.
            NotConnected = true;
            this.backend = backend;
        }
        /// <summary>
        /// Runs from the constructor without being awaited; if auth is already stored, the page
        /// navigates straight back.
        /// </summary>
        private async void Init()
        {
            var auth = await Settings.GetAuth();
            if (auth != null)
            {
                await NavigationService.NavigateBackAsync();
            }
        }
        private async void Login()
        {
                if (Device.RuntimePlatform == Device.Android)
                    DialogService.GetInstance().ShowLoading();
            // If either field is blank, the request is skipped and only the loading overlay and
            // busy flag are cleared below.
            if (!string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password))
            {
                await Task.Delay(500);
                IsBusy = true;
                try
                {
                    // Only the email is trimmed; the password is sent exactly as typed.
                    var result = await backend.Signin(new SigninModel() { Email = UserName.Trim(), Password = Password });
                    IsBusy = false;
                    DialogService.GetInstance().HideLoading();
                    // There are three outcomes. No data or an error flag shows the first server
                    // error, a successful reply signs in, and any other reply shows the server's
                    // message; each falls back to "Please Try Again".
                    if (result.Data == null || result.HasError == true)
                    {
                        await DialogService.ShowAlertAsync(result.Errors.FirstOrDefault()??"Please Try Again", Settings.BrandName(), "Ok");
                        return;
                    }
                    if (result.Data.IsSuccessful)
                    {
                        await Done(result);
                        return;
                    }
                        await DialogService.ShowAlertAsync(result.Data.Message ?? "Please Try Again", Settings.BrandName(), "Ok");
                }
                catch (Exception e)
                {
                    await DialogService.ShowAlertAsync("Someting went wrong, please try again!", Settings.BrandName(), "Ok");
                }
            }
            DialogService.GetInstance().HideLoading();
            IsBusy = false;
        }
        /// <summary>
        /// Persists the auth before the sign-in page is popped, then pushes the influencer page and
        /// shows a two-second toast confirming the login.
        /// </summary>
        private async Task Done(BizResponse<AuthResponse> model)
        {
            await Settings.SetAuth(model.Data);
            await NavigationService.NavigateBackAsync();
            await NavigationService.NavigateToAsync<InfluencerPageVm>();
            DialogService.GetInstance().Toast("You are loged in", TimeSpan.FromSeconds(2));
        }
    }
}
