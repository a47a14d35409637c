/*
 * Tabbed page that shows tab 1 when the sign-in view model sends its MessagingCenter message and
 * tab 0 when the sign-up view model sends its message.
 */
using TelraRo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Pinn2Authentication : TabbedPage
	{
		public Pinn2Authentication()
		{
			InitializeComponent();

			MessagingCenter.Subscribe<Pinn2SigninPageVm, bool>(this, "AuthTabChangetoSignup", (sender, arg) =>
			{
				ChangeTab(1);
			});
			MessagingCenter.Subscribe<Pinn2SignupPageVm, bool>(this, "AuthTabChangetoSignin", (sender, arg) =>
			{
				ChangeTab(0);
			});
		}

		public void ChangeTab(int index)
		{
			// Out-of-range indexes are dropped without error, so with two children only 0 and 1
			// change the page.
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
