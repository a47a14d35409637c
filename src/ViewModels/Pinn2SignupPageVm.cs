/*
 * Registers an influencer account by combining the form fields with the signed-in Instagram
 * profile, and verifies the email with a code when the backend asks for it. Signup checks the
 * passwords and fields and reads the follower count, full name and username from the Instagram
 * engine. It sends these with the email and country through IBackend.RequestSignup. A successful
 * reply either signs the user in through Done or sets ShowVerification, so VerifyEmail can submit
 * the code for the same email. Done stores the auth, pops this page and opens the influencer page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Datacollector.Insta;
using Instagram.Api.Private.Client;
using TelraRo.Models.Backend;
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels.Base;
using TelraRo.Views;
using UniMvvm.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraRo.ViewModels
{
    public class Pinn2SignupPageVm : ViewModelBase
    {
        string _username, _password, repeatPassword, country, verificationCode;
        public ICommand _signIn;
        public ICommand _signup;
        public ICommand _forgotPassword;
        public ICommand _openPrivacyPolicy;
        public ICommand _openTermsOfService;
        public ICommand _verify;
        bool showVerification = false;
        bool _connecting = false;
        IBackend backend;
        IEngine instagramApi;
        public bool Connecting { get => _connecting; set { _connecting = value; RaisePropertyChanged(() => Connecting); } }
        /// <summary>
        /// Keeps HideVerification as the inverse of ShowVerification and raises change
        /// notifications for both, so a view can bind to either one.
        /// </summary>
        public bool ShowVerification { get => showVerification; set { showVerification = value; HideVerification = !value; RaisePropertyChanged(() => ShowVerification); RaisePropertyChanged(() => HideVerification); } }
        public bool HideVerification { get; set; }
        /// <summary>
        /// Trimmed on assignment, so assigning null throws. UserName is the email sent to the
        /// backend for both sign-up and verification.
        /// </summary>
        public string UserName { get => _username; set { _username = value.Trim(); RaisePropertyChanged(() => UserName); } }
        public string VerificationCode { get => verificationCode; set { verificationCode = value.Trim(); RaisePropertyChanged(() => VerificationCode); } }
        public string Password { get => _password; set { _password = value; RaisePropertyChanged(() => Password); } }
        public string RepeatPassword { get => repeatPassword; set { repeatPassword = value; RaisePropertyChanged(() => RepeatPassword); } }
        /// <summary>
        /// Also trimmed on assignment, so assigning null throws.
        /// </summary>
        public string Country { get => country; set { country = value.Trim(); RaisePropertyChanged(() => Country); } }
        public ICommand SignIn => _signIn ?? (_signIn = new Command(() =>
        {
            // Only sends "AuthTabChangetoSignin"; this view model does not navigate by itself.
            MessagingCenter.Send(this, "AuthTabChangetoSignin");
        }));
        public ICommand Verify => _verify ?? (_verify = new Command(VerifyEmail));
        public ICommand SignUp => _signup ?? (_signup = new Command(Signup));
        public ICommand OpenTermsOfService => _openTermsOfService ?? (_openTermsOfService = new Command(async () => await Xamarin.Essentials.Browser.OpenAsync(Settings.TermsOfService(), BrowserLaunchMode.SystemPreferred)));
        public ICommand OpenPrivacyPolicy => _openPrivacyPolicy ?? (_openPrivacyPolicy = new Command(async () => await Xamarin.Essentials.Browser.OpenAsync(Settings.PrivacyPolicy(), BrowserLaunchMode.SystemPreferred)));
        public ICommand ForgotPassword => _forgotPassword ?? (_forgotPassword = new Command(async () => await NavigationService.NavigateToAsync<Pinn2RequestResetPasswordPageVm>()));
        public Pinn2SignupPageVm(IBackend backend, IEngine engine)
        {
            // Goes through the property so that HideVerification starts as true.
            ShowVerification = false;
            this.backend = backend;
            instagramApi = engine;
        }
        private async void Signup()
        {
            // Checked before the blank checks. Two null values count as equal and then fail the
            // whitespace check below.
            if (!string.Equals(Password, RepeatPassword))
            {
                await DialogService.ShowAlertAsync("Passwords do not match!", Settings.BrandName(), "Ok");
                return;
            }
            if (!string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password)
                && !string.IsNullOrWhiteSpace(Country) && !string.IsNullOrWhiteSpace(RepeatPassword))
            {
                IsBusy = true;
                try
                {
                    // The profile comes from the Instagram account the engine is signed in to, not
                    // from the form.
                    var profileid = instagramApi.GetMyUserId();
                    var profile = await instagramApi.GetByUserId(profileid);

                    // The overlay appears only on Android, and only after the profile lookup has
                    // finished.
                    if (Device.RuntimePlatform == Device.Android)
                        DialogService.GetInstance().ShowLoading();
                    // Email is the trimmed UserName and Phone is left empty. Followers reads the
                    // nullable count's Value, which throws when the count is missing and ends in
                    // the catch below.
                    var result = await backend.RequestSignup(new SignupModel() { Password = Password, Country = Country,
                        Phone="",Email= UserName, Media = instalist.Core.Model.InstaModels.SocialMedia.Instagram,
                        Followers = profile.User.FollowerCount.Value,
                        Role = instalist.Core.Model.InstaModels.RoleType.Influencer,Name=profile.User.FullName,
                        SocialPage = profile.User.Username});
                    DialogService.GetInstance().HideLoading();
                    IsBusy = false;
                    if (result.Data == null || result.HasError == true)
                    {
                        await DialogService.ShowAlertAsync(result.Errors.FirstOrDefault() ?? "Please Try Again", Settings.BrandName(), "Ok");
                        return;
                    }
                    // A successful reply without pending verification signs in now. One that needs
                    // verification reveals the code entry and waits for the Verify command.
                    if (result.Data.IsSuccessful && !result.Data.Needsverification)
                    {
                        await Done(result);
                        return;
                    }

                    if (result.Data.IsSuccessful && result.Data.Needsverification)
                    {
                        ShowVerification = true;
                        return;
                    }

                    await DialogService.ShowAlertAsync(result.Data.Message ?? "Please Try Again", Settings.BrandName(), "Ok");
                }
                catch (Exception e)
                {
                    DialogService.GetInstance().HideLoading();
                    // Every exception in this block, including a failed Instagram profile lookup,
                    // shows this same alert.
                    await DialogService.ShowAlertAsync("Username or password is wrong", Settings.BrandName(), "Ok");
                }
                DialogService.GetInstance().HideLoading();
            }
            IsBusy = false;
        }
        /// <summary>
        /// Submits the code together with the same UserName used at sign-up, and does nothing when
        /// the code is blank.
        /// </summary>
        private async void VerifyEmail()
        {
            if (!string.IsNullOrWhiteSpace(VerificationCode))
            {
                DialogService.GetInstance().ShowLoading();
                IsBusy = true;
                try
                {
                    var result = await backend.VerifyEmail(new VerificationModel() { Email = UserName, Code = VerificationCode });
                    DialogService.GetInstance().HideLoading();
                    IsBusy = false;
                    if (result.Data == null || result.HasError == true)
                    {
                        await DialogService.ShowAlertAsync(result.Errors.FirstOrDefault() ?? "Please Try Again", Settings.BrandName(), "Ok");
                        return;
                    }
                    if (result.Data.IsSuccessful && !result.Data.Needsverification)
                    {
                        await Done(result);
                        return;
                    }

                    // If the backend still requires verification, the code entry stays visible,
                    // and the server message or a default hint tells the user to check their
                    // inbox.
                    if (result.Data.IsSuccessful && result.Data.Needsverification)
                    {
                        ShowVerification = true;
                        await DialogService.ShowAlertAsync(result.Data.Message ?? "You’ll receive a verification code in your email inbox.", Settings.BrandName(), "Ok");
                        return;
                    }

                    await DialogService.ShowAlertAsync(result.Data.Message ?? "Please Try Again", Settings.BrandName(), "Ok");
                }
                catch (Exception e)
                {
                    await DialogService.ShowAlertAsync("Username or password is wrong", Settings.BrandName(), "Ok");
                }
                IsBusy = false;
                DialogService.GetInstance().HideLoading();
            }
        }
        /// <summary>
        /// Follows the same sequence as sign-in: persist the auth, pop this page, push the
        /// influencer page, then show a two-second toast.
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
