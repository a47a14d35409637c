// A web view whose platform renderer allows full-screen video; here a plain WebView.
using Xamarin.Forms;

namespace TelraRo.Renderers
{
    public class FullScreenEnabledWebView : WebView
    {
    }
}
