/*
 * Content page that only loads its compiled XAML layout when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NativeVideoPlayerPage : ContentPage
	{
		public NativeVideoPlayerPage()
		{
			InitializeComponent();
		}
	}
}
