/*
 * Shows HTML that the view model sends over MessagingCenter, and asks for a generation-0 garbage
 * collection when the page leaves view.
 */
using System;
using TelraRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoWebViewPage : ContentPage
    {
        public VideoWebViewPage()
        {
            InitializeComponent();
            // Each string sent under the "html" key replaces the web view's whole content as raw
            // HTML.
            MessagingCenter.Subscribe<VideoWebViewPageVm, string>(this, "html",
                (vm, s) => { webView.Source = new HtmlWebViewSource {Html = s}; });
        }

        protected override void OnDisappearing()
        {
            GC.Collect(0);
            base.OnDisappearing();
        }
    }
}
