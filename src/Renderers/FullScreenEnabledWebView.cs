using Xamarin.Forms;

namespace TelraRo.Renderers
{
    /// <summary>
    /// A web view whose platform renderer allows full-screen video; here a plain WebView.
    /// </summary>
    public class FullScreenEnabledWebView : WebView
    {
    }
}
