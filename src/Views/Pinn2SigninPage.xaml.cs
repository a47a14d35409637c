/*
 * A Xamarin.Forms page whose layout comes from its XAML markup, compiled at build time.
 */
namespace TelraRo.Views {
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	
	
	[global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class Pinn2SigninPage : global::Xamarin.Forms.ContentPage {
		
		public Pinn2SigninPage() {
			// Builds the controls declared in XAML; they can't be used before this call.
			this.InitializeComponent();
		}
	}
}
