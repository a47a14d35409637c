/*
 * A ViewCell that passes taps to static shopping view-model calls: its button searches for similar
 * items, and its image opens a product's link.
 */
using System;
using TelraRo.ViewModels.Base;
using TelraRo.Models.Backend;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views.Shopping.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimilarItemsMultiItemDataTemplate : ViewCell
    {
        public SimilarItemsMultiItemDataTemplate()
        {
            InitializeComponent();
        }

        private async void ShopSimilar_OnClicked(object sender, EventArgs e)
        {
            // Whatever the button is bound to is passed as the item to find similar items for.
            await  ScreenShoppingViewModel.FindSimilarItemsAsync((sender as Button).BindingContext);
        }
        
        private async void ShoppingItem_OnTapped(object sender, EventArgs e)
        {
            // The image's binding context is read as an InnerProduct, and its Url is the address
            // that gets opened.
            await ScreenShoppingViewModel.OpenUrlDirectlyAsync((((sender as Image).BindingContext) as InnerProduct)
                .Url);
        }
    }
}
