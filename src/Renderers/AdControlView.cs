// Where the app showed an ad banner; ads are not rebuilt, so this is an empty view.
using Xamarin.Forms;

namespace TelraRo.Renderers
{
    public class AdControlView : View
    {
    }
}
