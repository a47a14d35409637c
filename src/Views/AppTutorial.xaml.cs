/*
 * Declares a carousel page whose content is built from its compiled XAML markup by
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppTutorial : CarouselPage
    {
        public AppTutorial()
        {
            InitializeComponent();
        }
    }
}
