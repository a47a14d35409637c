using Xamarin.Forms;

namespace TelraRo.Renderers
{
    /// <summary>
    /// Where the app showed an ad banner; ads are not rebuilt, so this is an empty view.
    /// </summary>
    public class AdControlView : View
    {
    }
}
