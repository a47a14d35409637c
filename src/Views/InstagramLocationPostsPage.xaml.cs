/*
 * Builds the page from its XAML, forwards each link URL from a label's navigation event as a
 * "WordTapped" message, and requests a generation-0 garbage collection when the page disappears.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using HtmlAgilityPack;

using TelraRo.ViewModels;

using Acr.UserDialogs;

using Instagram.Api.Private;
using TelraRo.Services;

namespace TelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstagramLocationPostsPage : ContentPage
    {
        public InstagramLocationPostsPage()
        {
            InitializeComponent();
        }

        private void HtmlLabel_OnNavigated(object sender, WebNavigatingEventArgs e)
        {
            // Subscribers receive this only if they register for this page type, the "WordTapped"
            // key and a string payload.
            MessagingCenter.Send(this, "WordTapped", e.Url);
        }

        protected override void OnDisappearing()
        {
            GC.Collect(0);
            base.OnDisappearing();
        }
    }
}
