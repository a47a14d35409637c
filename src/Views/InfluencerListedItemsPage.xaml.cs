/*
 * Code-behind for a Xamarin.Forms page whose layout is XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfluencerListedItemsPage : ContentPage
    {
        public InfluencerListedItemsPage()
        {
            // Builds the XAML-defined controls; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
