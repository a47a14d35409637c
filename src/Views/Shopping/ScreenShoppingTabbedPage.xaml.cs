/*
 * A tabbed shopping page that lets other code switch tabs safely and takes over the hardware back
 * button, returning to the first tab and, after repeated presses, broadcasting a scroll-to-top
 * message.
 */
using TelraRo.Services;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static System.Net.Mime.MediaTypeNames;

namespace TelraRo.Views.Shopping
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScreenShoppingTabbedPage : TabbedPage
    {
        int exitAppRequestCount;

        public ScreenShoppingTabbedPage()
        {
            InitializeComponent();
        }

        public void ChangeTab(int index)
        {
            // Out-of-range indices, including negatives, are ignored without error.
            if (index <= Children.Count - 1 && index >= 0)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TabIndex = index;
                    CurrentPage = Children[index];
                });
            }
        }

        protected override void OnAppearing()
        {
            // Each time the page appears, the back-press count resets to five.
            exitAppRequestCount = 5;
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            exitAppRequestCount--;
            // Presses one to four return to the first tab; the fifth and later send the message.
            // Both branches return true, so the press is always consumed.
            if (exitAppRequestCount > 0)
            {
                ChangeTab(0);
                return true;
            }
            else
            {
                MessagingCenter.Send(this, "ScrollTopFeed");
                return true;
            }
        }
    }
}
