/*
 * Contract for page navigation by view model type, with data passed on to the new view models.
 */
using System;
using System.Threading.Tasks;

namespace UniMvvm.Services.Interfaces
{
    public interface INavigationService
    {
        Task NavigateToAsync<TViewModel>(params object[] data);
        Task NavigateToAsync(Type viewModelType, params object[] data);
        Task NavigateBackAsync();
    }
}
