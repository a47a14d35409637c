/*
 * Shows a web page whose URL arrives by MessagingCenter from WebViewPageVm, but only while the
 * page is visible; it titles the page with the URL's host and shows a spinner while navigating.
 */
using TelraRo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPage : ContentPage
    {
        public WebViewPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            MessagingCenter.Subscribe<WebViewPageVm, string>(this, "url", (page, url) =>
           {
               webView.Source = url;
               Title = new Uri(url).Host.Replace("www.", "");
           });

            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            // Pairs with the OnAppearing subscription, so a hidden page ignores urls.
            MessagingCenter.Unsubscribe<WebViewPageVm, string>(this, "url");
            base.OnDisappearing();
        }

        private void WebView_OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            // Hidden again in WebView_OnNavigated once loading ends.
            activity_indicator.IsVisible = true;
            activity_indicator.IsRunning = true;
        }

        private void WebView_OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            activity_indicator.IsVisible = false;
            activity_indicator.IsRunning = false;
        }
    }
}
