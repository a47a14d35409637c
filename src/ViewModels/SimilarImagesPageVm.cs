/*
 * Runs an image search for either a local file or a web URL and shows the matches by descending
 * score, each with a display-ready price string. InitializeAsync reads the path and an optional
 * boolean flag from the navigation array. FindSimilarImages then calls IBackend by URL for paths
 * starting with http and by file otherwise. The Google reverse-image page is offered only for URL
 * searches: the flag can turn it on, and any file search turns it off.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TelraRo.Models;
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraRo.ViewModels
{
    public class SimilarImagesPageVm : ScreenShoppingViewModel
    {
        private IBackend _backend;

        public bool ShowGoogle { get; set; }
        /// <summary>
        /// A new Command is built each time this property is read.
        /// </summary>
        public ICommand NavigateToGoogle => new Command(NavigateToGooglePage);

        /// <summary>
        /// Appends currentPath as the image_url value of Google's search-by-image address.
        /// </summary>
        private async void NavigateToGooglePage()
        {
            await NavigationService.NavigateToAsync<WebViewPageVm>(
                "https://www.google.com/searchbyimage?image_url=" + currentPath + "&encoded_image=&image_content=&filename=&hl=en-Us");
        }

        public SimilarImagesPageVm(IBackend backend)
        {
            _backend = backend;
        }

        private string currentPath;

        public override async Task InitializeAsync(object navigationData)
        {
            var param = (navigationData as object[]);
            var path = param?.FirstOrDefault() as string;
            // Only a two-element array sets ShowGoogle, and only an actual boolean true makes it
            // true.
            if (param.Length == 2)
                ShowGoogle = param[1] is bool a && a;
            RaisePropertyChanged(() => ShowGoogle);
            currentPath = path;
            // Items is replaced before the search runs. The view is told about the new collection
            // only when results arrive.
            Items = new ObservableRangeCollection<Models.Backend.ImageSearchResponseResult>();

            await FindSimilarImages(path);
        }


        public ObservableRangeCollection<Models.Backend.ImageSearchResponseResult> Items { get; set; }

        private async Task FindSimilarImages(string path)
        {
            // An empty or blank path ends the search with no request, leaving Items empty.
            if (string.IsNullOrWhiteSpace(path))
            {
                IsBusy = false;
                return;
            }

            IsBusy = true;
            try
            {
                Models.Backend.ImageSearchResponseModel response;
                if (path.StartsWith("http"))
                {
                    response = await _backend.ImageSearchByUrl(path);
                }
                else
                {
                    response = await _backend.ImageSearch(path);
                    ShowGoogle = false;
                    RaisePropertyChanged(() => ShowGoogle);

                }

                // Price text is rewritten in place. A price that parses to a positive integer, or
                // any price with no currency, gets a "Price: " prefix; otherwise the currency is
                // prepended, and an exact "usd" shows as "$". For example, "25" with "usd" becomes
                // "Price: 25" and "0" with "eur" becomes "eur0". "9.99" fails int parsing, so with
                // "usd" it becomes "$9.99".
                if (response?.Result != null && response.Result.Any())
                {
                    for (var i = 0; i < response.Result.Count; i++)
                    {
                        int.TryParse(response.Result[i].Metadata.Price, out var val);
                        if (val > 0 || string.IsNullOrWhiteSpace(response.Result[i].Metadata.Currency))
                        {
                            response.Result[i].Metadata.Price =
                                "Price: " + response.Result[i].Metadata.Price;
                        }
                        else
                        {
                            response.Result[i].Metadata.Price =
                                (response.Result[i].Metadata.Currency.Equals("usd") ? "$" : response.Result[i].Metadata.Currency)
                                + response.Result[i].Metadata.Price;
                        }
                    }

                    Items.AddRange(response.Result.OrderByDescending(a => a.Score), NotifyCollectionChangedAction.Add);
                    RaisePropertyChanged(() => Items);
                }
            }
            finally
            {
                // IsBusy is cleared even when the backend call throws; the exception still
                // propagates to InitializeAsync's caller.
                IsBusy = false;
            }
        }
    }
}
