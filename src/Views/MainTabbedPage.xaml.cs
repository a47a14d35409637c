/*
 * Tabbed root page whose ChangeTab switches the visible child page on the main thread, ignoring
 * any index outside the range of its children.
 */
using TelraRo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainTabbedPage : TabbedPage
	{
		private int exitAppRequestCount;

		public MainTabbedPage()
		{
			InitializeComponent();
		}

		public void ChangeTab(int index)
		{
			if (index <= Children.Count - 1 && index >= 0)
			{
				Device.BeginInvokeOnMainThread(()=> 
				{
					TabIndex = index;

					CurrentPage = Children[index];
				});
			}
		}
	}
}
