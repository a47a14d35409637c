/*
 * Code-behind for a build-time-compiled XAML page; its constructor just loads the markup's
 * controls.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Pinn2ResetPassword : ContentPage
    {
        public Pinn2ResetPassword()
        {
            InitializeComponent();
        }
    }
}
