/*
 * Sends a password reset request for the entered email to the backend, then tells the user to
 * check their inbox and returns to the previous page. Any failure shows a retry alert instead.
 */
using System;
using System.Windows.Input;
using TelraRo.Models.Backend;
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels.Base;
using TelraRo.Views;
using UniMvvm.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraRo.ViewModels
{
    public class Pinn2RequestResetPasswordPageVm : ViewModelBase
    {
        ICommand submit;
        IBackend backend;
        string _username;
        public ICommand Submit => submit ?? (submit = new Command(RequestResetPassword));
        public string UserName
        {
            get => _username;
            set
            {
                _username = value;
                RaisePropertyChanged(() => UserName);
            }
        }
        public Pinn2RequestResetPasswordPageVm(IBackend backend)
        {
            this.backend = backend;
        }
        private async void RequestResetPassword()
        {
                // The loading overlay is shown only on Android, but HideLoading runs on every
                // platform at the end.
                if (Device.RuntimePlatform == Device.Android)
                    DialogService.GetInstance().ShowLoading();
            IsBusy = true;
            try
            {
                // A null UserName makes Trim throw, which ends in the retry alert. The result
                // value itself is not inspected.
                var result = await backend.RequestResetPassword(new ResetPasswordRequestModel() { Email = UserName.Trim() });
                await DialogService.ShowAlertAsync("Check your email and follow the instruction to reset your password", Settings.BrandName(), "ok");
                await NavigationService.NavigateBackAsync();
            }
            catch (Exception e)
            {
                await DialogService.ShowAlertAsync("Please try again", Settings.BrandName(), "ok");
            }
            IsBusy = false;
            DialogService.GetInstance().HideLoading();
        }
    }
}
