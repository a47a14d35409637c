/*
 * Shows loading indicators on this page in response to messages that InstagramAuthPageVm sends
 * through MessagingCenter, subscribing once when the page is constructed.
 */
using System;
using TelraRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstagramAuthPage : ContentPage {
        public InstagramAuthPage() {
            InitializeComponent();
            // Subscribing after InitializeComponent ensures the named elements exist; the sent
            // flag sets the connecting label's visibility directly.
            MessagingCenter.Subscribe<InstagramAuthPageVm, bool>(this, "ActivateLoading", (sender, arg) => {
                connectingLabel.IsVisible = arg;
            });
            MessagingCenter.Subscribe<InstagramAuthPageVm, bool>(this, "ActivateInstaLoading", (sender, arg) => {
                instagramLogo.IsVisible = true;
            });
        }
    }
}
