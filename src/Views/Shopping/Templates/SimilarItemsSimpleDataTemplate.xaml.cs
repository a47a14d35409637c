/*
 * Xamarin.Forms list cell whose button and image handlers each pass the tapped control's
 * BindingContext to a static ScreenShoppingViewModel method that finds similar items, opens a URL,
 * saves a like or shares it.
 */
using System;
using TelraRo.Models;
using TelraRo.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views.Shopping.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimilarItemsSimpleDataTemplate : ViewCell
    {
        public SimilarItemsSimpleDataTemplate()
        {
            // Builds the XAML layout and hooks up the handlers below.
            InitializeComponent();
        }

        private async void ShopSimilar_OnClicked(object sender, EventArgs e)
        {
            // The control's BindingContext is inherited from the cell unless set, so it is
            // normally this row's item.
            await ScreenShoppingViewModel.FindSimilarItemsAsync((sender as Button).BindingContext);
        }

        private async void ShoppingItem_OnTapped(object sender, EventArgs e)
        {
            await ScreenShoppingViewModel.OpenUrlAsync((sender as Image).BindingContext);
        }

        private async void LikeItem_OnTapped(object sender, EventArgs e)
        {
            await ScreenShoppingViewModel.SaveLikedItemAsync((sender as Image).BindingContext);
        }

        private async void ShareItem_OnTapped(object sender, EventArgs e)
        {
            await ScreenShoppingViewModel.ShareAsync((sender as Image).BindingContext);
        }
    }
}
