/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstagramProfilePage : ContentPage
    {
        public InstagramProfilePage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
