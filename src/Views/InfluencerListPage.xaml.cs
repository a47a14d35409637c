/*
 * Code-behind for a Xamarin.Forms page defined entirely by its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InfluencerListPage : ContentPage
	{
		public InfluencerListPage()
		{
			InitializeComponent();
		}
	}
}
