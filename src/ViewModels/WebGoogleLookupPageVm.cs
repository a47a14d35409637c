/*
 * A view model that copies a given URL to the clipboard, shows a confirmation alert, then
 * navigates back.
 */
using System;
using TelraRo.Models;
using TelraRo.Services;
using Xamarin.Forms;
using UniMvvm.ViewModels;
using UniMvvm.ViewModels.Base;
using TelraRo.Services.Interfaces;
using Acr.UserDialogs;
using Plugin.Share.Abstractions;

namespace TelraRo.ViewModels
{
    public class WebGoogleLookupPageVm : UniMvvm.ViewModels.Base.ViewModelBase
    {
        public WebGoogleLookupPageVm() { }
        /// <summary>
        /// Because this is async void, callers cannot await it, and each step starts only after the
        /// previous one finishes.
        /// </summary>
        public async void CopyUrl(string url)
        {
            await Xamarin.Essentials.Clipboard.SetTextAsync(url);
            await DialogService.ShowAlertAsync("The Url is copied to your clipboard", Settings.BrandName(), "ok");
            await NavigationService.NavigateBackAsync();
        }
    }
}
