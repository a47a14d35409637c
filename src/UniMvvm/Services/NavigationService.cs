/*
 * Navigates by view model type. ViewFactory creates and binds the page, the page is pushed or
 * becomes the root, and only then are the bound view models initialized in turn with the data.
 */
using System;
using System.Threading.Tasks;
using UniMvvm.Services.Interfaces;
using UniMvvm.Views;
using Xamarin.Forms;

namespace UniMvvm.Services
{
    /// <summary>
    /// Pushes the page mapped to a view model on the application's NavigationPage, then
    /// initializes the new view models with the navigation data.
    /// </summary>
    public class NavigationService : INavigationService
    {
        public Task NavigateToAsync<TViewModel>(params object[] data) => NavigateToAsync(typeof(TViewModel), data);

        public async Task NavigateToAsync(Type viewModelType, params object[] data)
        {
            var page = ViewFactory.CreatePage(viewModelType);
            var viewModels = ViewFactory.Bind(page, viewModelType);
            // When the main page is not a NavigationPage, the new page becomes the root of a fresh
            // one and there is no way back.
            if (Application.Current.MainPage is NavigationPage navigation)
            {
                await navigation.PushAsync(page);
            }
            else
            {
                Application.Current.MainPage = new NavigationPage(page);
            }

            foreach (var viewModel in viewModels)
            {
                await viewModel.InitializeAsync(data);
            }
        }

        public async Task NavigateBackAsync()
        {
            // Does nothing on the root page or when the main page is not a NavigationPage.
            if (Application.Current.MainPage is NavigationPage navigation && navigation.Navigation.NavigationStack.Count > 1)
            {
                await navigation.PopAsync();
            }
        }
    }
}
