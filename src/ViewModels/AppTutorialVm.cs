/*
 * Exposes one lazily created Start command, which marks the view model busy and then hands control
 * to App.Init to start the app.
 */
using System.Windows.Input;
using TelraRo.Services.Interfaces;
using UniMvvm.ViewModels.Base;
using Xamarin.Forms;

namespace TelraRo.ViewModels
{
    public class AppTutorialVm : ViewModelBase
    {
        private ICommand _startApp = null;

        public ICommand Start => _startApp ?? (_startApp = new Command(() =>
            {
                StartApp();
            }));

        private void StartApp()
        {
            IsBusy = true;

            App.Init();
        }
    }
}
