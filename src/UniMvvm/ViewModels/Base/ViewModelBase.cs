/*
 * Base class for view models. It raises PropertyChanged on the main thread. It resolves the
 * navigation and dialog services from UniMvvmEngine on first use and keeps them. It holds a busy
 * flag whose inverse is notified along with it. InitializeAsync is the hook that subclasses
 * override, and by default it finishes at once and ignores its argument.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;
using UniMvvm.Extensions;
using UniMvvm.Services.Interfaces;

namespace UniMvvm.ViewModels.Base
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        INavigationService navigationService;
        IDialogService dialogService;
        bool isBusy;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Resolved on the first read and cached in the field, so later reads skip the engine.
        /// </summary>
        public INavigationService NavigationService =>
            navigationService ?? (navigationService = (INavigationService) UniMvvmEngine.Resolve(typeof(INavigationService)));

        public IDialogService DialogService =>
            dialogService ?? (dialogService = (IDialogService) UniMvvmEngine.Resolve(typeof(IDialogService)));

        public bool IsBusy
        {
            get => isBusy;
            // Raises both names on every set, even when the value is unchanged, so bindings to
            // IsNotBusy refresh as well.
            set
            {
                isBusy = value;
                RaisePropertyChanged(() => IsBusy);
                RaisePropertyChanged(() => IsNotBusy);
            }
        }

        public bool IsNotBusy => !isBusy;

        public virtual Task InitializeAsync(object navigationData) => Task.CompletedTask;

        public void RaisePropertyChanged<T>(Expression<Func<T>> property) => RaisePropertyChanged(property.GetPropertyName());

        /// <summary>
        /// Posted to the main thread: views update there, and a change raised just before the
        /// property is set reaches them with the new value.
        /// </summary>
        public void RaisePropertyChanged(string propertyName) =>
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
    }
}
