/*
 * Hosts a web view that starts on Google, shows a spinner while each page loads, and lets a menu
 * item pass the latest URL to the view model for copying.
 */
using System;
using TelraRo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebGoogleLookupPage : ContentPage
    {
        private string currentUrl;
        public WebGoogleLookupPage()
        {
            InitializeComponent();
            webView.Source = "http://google.com";
        }

        private void WebView_OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            activity_indicator.IsVisible = true;
            activity_indicator.IsRunning = true;
            // Recorded when navigation starts, so it holds the requested URL even if that page is
            // still loading.
            currentUrl = e.Url;
        }

        private void WebView_OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            activity_indicator.IsVisible = false;
            activity_indicator.IsRunning = false;
        }

        /// <summary>
        /// Passes whatever URL the last Navigating event recorded.
        /// </summary>
        private void MenuItem_OnClicked(object sender, EventArgs e)
        {
            (BindingContext as WebGoogleLookupPageVm).CopyUrl(currentUrl);
        }
    }
}
