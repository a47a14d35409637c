/*
 * Tabbed page view model with no members beyond ViewModelBase's.
 */
using UniMvvm.ViewModels.Base;

namespace TelraRo.ViewModels
{
    public class MainTabbedPageVm : ViewModelBase
    {
        public MainTabbedPageVm()
        {
        }
    }
}
