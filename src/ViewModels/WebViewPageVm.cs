/*
 * Receives a URL as navigation data, broadcasts it through MessagingCenter, logs two analytics
 * events for it, and offers a command that opens it in the external browser; InitializeAsync must
 * run first, since OpenBrowser reads the url field that it sets.
 */
using TelraRo.Services.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using UniMvvm.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraRo.ViewModels
{
    public class WebViewPageVm : UniMvvm.ViewModels.Base.ViewModelBase
    {
        private string url;
        ICommand openbrowser;
        public ICommand OpenInBrowser
        {
            get
            {
                // The command is created on the first read and reused afterwards.
                if (openbrowser == null)
                    openbrowser = new Command(() => OpenBrowser());
                return openbrowser;
                 }
        }

        async void OpenBrowser()
        {
            await Browser.OpenAsync(url, BrowserLaunchMode.External);
        }
        public override Task InitializeAsync(object navigationData)
        {
            // Uses the first array element; if that element is not a string, url stays null.
            url = (navigationData as object[]).FirstOrDefault() as string;
            MessagingCenter.Send(this, "url", url);
            DependencyService.Get<IAnalyticsService>().LogEvent("open_inapp_url", "url", url);
            DependencyService.Get<IAnalyticsService>().LogEvent("open_inapp_website", "url", new Uri(url).Host);
            return base.InitializeAsync(navigationData);
        }
    }
}
