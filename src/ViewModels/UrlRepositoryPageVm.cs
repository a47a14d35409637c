/*
 * Takes a search query from navigation data, reduces it to its word characters and lists one entry
 * per category among the URLs that match it. Picking a category, whether by selection or by the
 * command, leads to NavigateToWebsite. A category with one URL opens that URL in the web view
 * page. Otherwise an action sheet of the category's site names is shown, and the chosen site opens
 * in the external browser or the web view according to its flag. InitializeAsync starts Items and
 * SearchText as NotifyTaskCompletion wrappers over delayed tasks, and NavigateToWebsite reads
 * SearchText.Result, so it depends on that task having finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using TelraRo.Models;
using TelraRo.ViewModels.Base;
using UniMvvm.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraRo.ViewModels
{
    public class UrlRepositoryPageVm : ViewModelBase
    {
        public NotifyTaskCompletion<string> SearchText { get; set; }

        private GroupedListUrls _ItemSelected;

        /// <summary>
        /// Setting a new non-null group opens it before the change is announced; setting the same
        /// value again does nothing, and setting null only clears it and notifies.
        /// </summary>
        public GroupedListUrls objItemSelected
        {
            set
            {
                if (_ItemSelected != value)
                {
                    _ItemSelected = value;

                    if (value != null)
                    {
                        NavigateToWebsite(value);
                    }

                    RaisePropertyChanged(() => objItemSelected);
                }
            }

            get
            {
                return _ItemSelected;
            }
        }

        ICommand _showOptions;
        /// <summary>
        /// Built on first read and cached; the command parameter is passed straight to
        /// NavigateToWebsite.
        /// </summary>
        public ICommand ShowOptions => _showOptions ?? (_showOptions = new Command(NavigateToWebsite));

        public NotifyTaskCompletion<List<GroupedListUrls>> Items { get; set; }

        public UrlRepositoryPageVm()
        {
            RaisePropertyChanged(() => Items);
            RaisePropertyChanged(() => SearchText);
        }

        string _searchText;
        List<SearchUrlModel> AllUrls;

        private async void NavigateToWebsite(object o)
        {
            var urlModel = o as GroupedListUrls;

            // The URL list is fetched again from the search text instead of reusing the list that
            // GetItems built.
            AllUrls = SearchUrlModel.GetUrls(SearchText.Result);

            // A category with exactly one URL skips the action sheet and always opens in the web
            // view page, whatever its browser flag says.
            if (AllUrls.Count(a => a.Category == urlModel.Title) == 1)
            {
                await NavigationService.NavigateToAsync<WebViewPageVm>(new object[]{
                    AllUrls.Single(a => a.Category == urlModel.Title).Url });
                return;
            }

            var res = await DialogService.GetInstance().ActionSheetAsync(urlModel.Title, "cancel", "",
                null, AllUrls.Where(a => a.Category == urlModel.Title)
                .Select(a => a.WebsiteName).ToArray());

            if (res.Equals("cancel")) return;

            // If two sites in the category share the chosen name, the first one wins.
            var site = AllUrls.Where(a => a.Category == urlModel.Title).FirstOrDefault(a => a.WebsiteName.Equals(res));

            if (site.OpenInDeviceBrowser)
            {
                await Browser.OpenAsync(site.Url, BrowserLaunchMode.External);
            }
            else
            {
                await NavigationService.NavigateToAsync<WebViewPageVm>(new object[]{
                    site?.Url });
            }
        }

        public override async Task InitializeAsync(object navigationData)
        {
            // Only the first element of the navigation array is used as the query.
            var query = (navigationData as object[]).FirstOrDefault() as string;

            // For example, "news, sport!" becomes "news sport".
            query = NormalizeText(query);

            // Both tasks are started here without being awaited, so the bindings get their results
            // once the delays end.
            Items = new NotifyTaskCompletion<List<GroupedListUrls>>(GetItems(query));
            SearchText = new NotifyTaskCompletion<string>(SetSearchText(query));
        }

        private async Task<string> SetSearchText(string input)
        {
            await Task.Delay(200);
            RaisePropertyChanged(() => SearchText);

            return input;
        }

        private async Task<List<GroupedListUrls>> GetItems(string query)
        {
            await Task.Delay(300);
            RaisePropertyChanged(() => Items);

            List<GroupedListUrls> items = new List<GroupedListUrls>();

            AllUrls = SearchUrlModel.GetUrls(query);

            // One entry per distinct category, in order of first appearance, with ShortName and
            // Title both set to the category; categories A, B, A give entries A, B.
            foreach (var item in AllUrls.GroupBy(a => a.Category))
            {
                items.Add(new GroupedListUrls { ShortName = item.Key, Title = item.Key });
            }

            RaisePropertyChanged(() => Items);
            return items;
        }

        private string NormalizeText(string input)
        {
            StringBuilder sb = new StringBuilder("");

            // Each run of word characters is followed by one space and the trailing space is
            // trimmed; input with no word characters gives an empty string.
            foreach (Match match in Regex.Matches(input, @"[\w]+"))
            {
                sb.Append(match.Value + " ");
            }

            return sb.ToString().Trim();
        }
    }
}
