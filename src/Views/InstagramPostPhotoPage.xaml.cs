/*
 * Page whose appearing and disappearing are announced over MessagingCenter for subscribers to
 * react to, and which can ask its MainTabbedPage parent to switch to tab index 0.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstagramPostPhotoPage : ContentPage
    {
        public InstagramPostPhotoPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Only subscribers registered for this page type with a string argument receive this
            // message.
            MessagingCenter.Send(this, "PostPhoto", "hey");
            base.OnAppearing();
        }

        public void ChangeTab()
        {
            // Outside a MainTabbedPage the cast yields null, and the caught exception
            // makes this a no-op.
            try
            {
                (Parent as MainTabbedPage).ChangeTab(0);
            }
            catch (System.Exception)
            {
            }
        }

        protected override void OnDisappearing()
        {
            // Sent without an argument, so it reaches only subscribers registered without an
            // argument type.
            MessagingCenter.Send(this, "PostPhotoDone");
            base.OnDisappearing();
        }
    }
}
