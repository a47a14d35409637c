/*
 * Shows a page whose HTML label forwards each tapped link's URL to other code as a "WordTapped"
 * message.
 */
using TelraRo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstagramCollectionsPage : ContentPage
    {
        public InstagramCollectionsPage()
        {
            InitializeComponent();
        }

        private void HtmlLabel_OnNavigated(object sender, WebNavigatingEventArgs e)
        {
            // Subscribers receive the URL string only if they subscribe with this page type as
            // sender and string arguments.
            MessagingCenter.Send(this, "WordTapped", e.Url);
        }
    }
}
