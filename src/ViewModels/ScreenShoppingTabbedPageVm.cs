/*
 * Tabbed-page view model with no members of its own; all of its behaviour comes from
 * ViewModelBase.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using TelraRo.Services;
using TelraRo.Services.Interfaces;
using UniMvvm.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraRo.ViewModels
{
    public class ScreenShoppingTabbedPageVm : ViewModelBase
    {
    }
}
