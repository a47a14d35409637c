/*
 * Xamarin.Forms page whose content comes entirely from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InstagramStoryPage : ContentPage
	{
		public InstagramStoryPage()
		{
			// Builds the XAML controls; named elements are null until this runs.
			InitializeComponent();
		}
	}
}
