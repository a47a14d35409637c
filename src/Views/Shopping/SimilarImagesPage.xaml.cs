/*
 * Page code-behind whose entire content comes from its build-time compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views.Shopping
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimilarImagesPage : ContentPage
    {
        public SimilarImagesPage()
        {
            // Builds the XAML-declared controls, so it must run first.
            InitializeComponent();
        }
    }
}
