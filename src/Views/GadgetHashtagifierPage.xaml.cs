/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GadgetHashtagifierPage : ContentPage
    {
        public GadgetHashtagifierPage()
        {
            // Builds the XAML-declared controls, which are not available before this call.
            InitializeComponent();
        }
    }
}
