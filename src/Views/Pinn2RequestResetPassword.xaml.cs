/*
 * Code-behind for a XAML content page whose constructor only builds the layout defined in its
 * markup.
 */
using TelraRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Pinn2RequestResetPassword : ContentPage
    {
        public Pinn2RequestResetPassword()
        {
            InitializeComponent();
        }
    }
}
