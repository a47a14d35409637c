/*
 * Shows a post cell that passes links tapped in its HTML label to the parent's view model and
 * plays a like animation on tap.
 */
using System;

using ImageCircle.Forms.Plugin.Abstractions;

using TelraRo.ViewModels.Base;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InstagramPostViewCell : ViewCell
	{
		public InstagramPostViewCell()
		{
			InitializeComponent();
		}
		private async void HtmlLabel_OnNavigated(object sender, WebNavigatingEventArgs e)
		{
            await (Parent.BindingContext as Pinn2ViewModel).OpenUrl(e.Url);
        }
		
        private async void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            // Each awaited step starts after the last ends: the image grows to 2.8, settles at
            // 2.5, then shrinks to 0 and vanishes, taking 860 ms in all.
            await likeImage.ScaleTo(2.8, 300);
			await likeImage.ScaleTo(2.5, 410);
			await likeImage.ScaleTo(0, 150);
        }
	}
}
