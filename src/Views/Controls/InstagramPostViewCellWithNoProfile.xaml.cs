/*
 * Code-behind for a list cell whose HTML label passes each tapped link's URL to the parent
 * element's view model to open.
 */
using System;
using TelraRo.FormsTools.Converters;
using TelraRo.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InstagramPostViewCellWithNoProfile : ViewCell
	{
		public InstagramPostViewCellWithNoProfile()
		{
			InitializeComponent();
		}

		private async void HtmlLabel_OnNavigated(object sender, WebNavigatingEventArgs e)
		{
			// Requires the parent's binding context to be a Pinn2ViewModel.
			await (Parent.BindingContext as Pinn2ViewModel).OpenUrl(e.Url);
		}
	}
}
