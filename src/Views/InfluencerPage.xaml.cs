/*
 * Page whose tap handler opens the pricing address from Settings.PricingUrl in the device browser.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfluencerPage : ContentPage
    {

        public InfluencerPage()
        {
            InitializeComponent();
        }

        private async void TapGestureRecognizer_OnTapped(object sender, System.EventArgs e)
        {
            // PricingUrl is called again on every tap rather than cached when the page is built.
            await Xamarin.Essentials.Browser.OpenAsync(Settings.PricingUrl());
        }
    }
}
