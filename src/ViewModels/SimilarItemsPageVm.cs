/*
 * Shows shopping results that IGoogleScrapper finds for an image URL. InitializeAsync starts the
 * search and wraps its task in NotifyTaskCompletion, which the view binds to. Selecting a result
 * navigates to the web view with that result's Url.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GoogleScrapper;
using TelraRo.Models;
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels.Base;
using UniMvvm.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraRo.ViewModels
{
    public class SimilarItemsPageVm : ViewModelBase
    {
        private IGoogleScrapper scrapper;


        private ICommand _openUrlCommand;

        public ICommand OpenUrl => _openUrlCommand ?? (_openUrlCommand = new Command(
                                       async (object o) =>
                                       {
                                           await NavigationService.NavigateToAsync<WebViewPageVm>(
                                               (o as SearchResult).Url);
                                       }));

        public NotifyTaskCompletion<List<SearchResult>> Items { get; set; }

        public SimilarItemsPageVm(IGoogleScrapper scrapper)
        {
            this.scrapper = scrapper;
        }

        public override Task InitializeAsync(object navigationData)
        {
            // navigationData is expected to be an object array whose first element is a Uri. The
            // search starts immediately with the Uri's string form.
            var uri = (navigationData as object[])?.FirstOrDefault() as Uri;


            Items = new NotifyTaskCompletion<List<SearchResult>>(SearchSimilarItems(uri.ToString()));

            return base.InitializeAsync(navigationData);
        }

        private async Task<List<SearchResult>> SearchSimilarItems(string url)
        {
            // This runs synchronously up to the await, while the NotifyTaskCompletion argument is
            // still being evaluated. So the notification fires before Items is assigned and while
            // it still holds the previous value.
            RaisePropertyChanged(() => Items);
            return await scrapper.SearchImageByUrl(url);
        }
    }
}
