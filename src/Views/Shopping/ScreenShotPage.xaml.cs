/*
 * Page whose code only loads its XAML and, on each appearance, calls Init on a ScreenshopPageVm
 * binding context; any other context is left alone.
 */
using TelraRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views.Shopping
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScreenShotPage : ContentPage
    {
        public ScreenShotPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reloads the screenshots on every appearance.
        /// </summary>
        protected override void OnAppearing()
        {
            (BindingContext as ScreenshopPageVm)?.Init();
        }
    }
}
