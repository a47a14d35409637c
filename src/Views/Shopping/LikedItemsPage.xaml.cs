/*
 * Builds the compiled XAML layout, then has the bound view model initialize each time the page is
 * shown.
 */
using TelraRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views.Shopping
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LikedItemsPage : ContentPage
    {
        public LikedItemsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every appearance, not once; a BindingContext that is not a LikedItemsPageVm
        /// makes the cast null and throws.
        /// </summary>
        protected override void OnAppearing()
        {
            (BindingContext as LikedItemsPageVm).Init();
        }
    }
}
