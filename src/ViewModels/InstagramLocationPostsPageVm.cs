/*
 * Backs a page listing Instagram posts for one location. InitializeAsync takes the Item passed in
 * navigation, uses its location Pk as the search query and starts the first load. LoadData wraps
 * SearchLocations in a NotifyTaskCompletion assigned to Items, and LoadMore repeats this with the
 * stored _maxId cursor. SearchLocations merges ranked and regular posts, rewrites captions through
 * the text analyser, and updates the busy and empty flags and the cursor. The other commands open
 * the map, search users or navigate using the current Location, or step the carousel inside one
 * post.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Datacollector.Insta;
using Instagram.Api.Private.Client;
using Instagram.Api.Private.Client.Locations;
using Instagram.Api.Private.Client.TimeLine;
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels;
using TelraRo.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraRo.ViewModels
{
    public class InstagramLocationPostsPageVm : Pinn2ViewModel
    {
        /// <summary>
        /// Paging cursor sent with each fetch; empty asks for the first page, and after each fetch
        /// it holds the feed's NextMaxId.
        /// </summary>
        string _maxId = "";
        private string _searchQuery;
        private string _title;
        private string _address;
        private bool _hasNoItems;


        public bool HasNoItems
        {
            get => _hasNoItems;
            set
            {
                _hasNoItems = value;
                RaisePropertyChanged(() => HasNoItems);
            }
        }

        /// <summary>
        /// Setting this also copies the item's title and nested location address into Title and
        /// Address, so those bindings follow any change of location.
        /// </summary>
        public Item Location
        {
            get => _location;
            set
            {
                _location = value;
                RaisePropertyChanged(() => Location);
                Title = value.Title;
                Address = Location.Location.Address;
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string Address
        {
            get => _address;
            set
            {
                _address = value;
                RaisePropertyChanged(() => Address);
            }
        }

        public string SearchQuery
        {
            get => _searchQuery;
            set
            {
                _searchQuery = value;
                RaisePropertyChanged(() => SearchQuery);
            }
        }

        public TelraRo.ViewModels.Base.NotifyTaskCompletion<List<MediaOrAd>> Items { get; set; }
        private IEngine InstaApi;
        private Item _location;
        private ICommand _search;
        private ICommand _loadMore;
        private ICommand _showOnMaps;
        private ICommand _searchUsers;
        private readonly ITextAnalyser TextAnalyser;
        private ICommand _gotoNextCarouselItem;
        private ICommand _gotoPreviousCarouselItem;

        /// <summary>
        /// Finds the post whose Id matches the command parameter and advances its carousel; the
        /// parameter must be a MediaOrAd, and Single throws if no post or more than one post has
        /// that Id.
        /// </summary>
        public ICommand GotoNextCarouselItem => _gotoNextCarouselItem ?? (_gotoNextCarouselItem = new Command((o) =>
        {
            var item = Items.Result
                .Single(a => a.Id == (o as MediaOrAd).Id);
            var index = Items.Result.IndexOf(item);
            Items.Result[index].GoToNextItem();
        }));

        public ICommand GotoPreviousCarouselItem => _gotoPreviousCarouselItem ?? (_gotoPreviousCarouselItem = new Command((o) =>
        {
            var item = Items.Result
                .Single(a => a.Id == (o as MediaOrAd).Id);
            var index = Items.Result.IndexOf(item);
            Items.Result[index].GoToPreviousItem();
        }));

        public ICommand Search => _search ?? (_search = new Command(async () =>
            await NavigationService.NavigateToAsync<UrlRepositoryPageVm>(Location.Title)));

        public ICommand SearchUsers => _searchUsers ?? (_searchUsers = new Command(
            () => { SearchPeople(Title); }));

        /// <summary>
        /// Opens the platform map at the location's coordinates, labelled with its title; Lat and
        /// Lng are read through .Value, so both must be set.
        /// </summary>
        public ICommand ShowOnMaps => _showOnMaps ?? (_showOnMaps = new Command(
            async () =>
            {

                await Map.OpenAsync(
                    new Xamarin.Essentials.Location(Location.Location.Lat.Value, Location.Location.Lng.Value),
                    new MapLaunchOptions
                    {
                        NavigationMode = NavigationMode.Default,
                        Name = Location.Title
                    });
            }));

        /// <summary>
        /// Each call fetches the page after _maxId and replaces Items with a new wrapper that holds
        /// only that page, not the earlier posts.
        /// </summary>
        public ICommand LoadMore => _loadMore ?? (_loadMore = new Command(()
            => { LoadData(); }));

        public InstagramLocationPostsPageVm(IEngine instaApi, ITextAnalyser textAnalyser)
        {
            InstaApi = instaApi;
            TextAnalyser = textAnalyser;
        }

        /// <summary>
        /// reset true clears the cursor so the fetch starts over from the first page.
        /// </summary>
        void LoadData(bool reset = false)
        {
            Items = new Base.NotifyTaskCompletion<List<MediaOrAd>>(
                SearchLocations(reset));
        }

        async Task<List<MediaOrAd>> SearchLocations(bool reset = false)
        {
            List<MediaOrAd> ret = null;
            IsBusy = true;
            if (reset)
                _maxId = "";
            IsBusy = true;
            // Strips hash signs from the query before it is sent, e.g. "#123" becomes "123".
            SearchQuery = SearchQuery.Replace("#", "");
            RaisePropertyChanged(() => Items);
            ret = new List<MediaOrAd>();
            LocationFeed items;
            // On failure the busy flag is cleared before the exception is rethrown, so it surfaces
            // through the returned task.
            try { items = await InstaApi.GetLocation(SearchQuery, _maxId); }
            catch { IsBusy = false; throw; }
            if (items.RankedItems != null && items.RankedItems.Any())
            {
                // Ranked posts are appended after the regular ones, so the page lists the regular
                // posts first.
                items.Items.AddRange(items.RankedItems);
            }
            // Every non-empty caption is replaced by the analyser's output; the null-conditional
            // Count makes the loop run zero times when Items is null.
            for (int i = 0; i < items.Items?.Count; i++)
            {
                if (!string.IsNullOrEmpty(items.Items[i]?.Caption?.Text))
                {
                    items.Items[i].Caption.Text = TextAnalyser.AnalyseCaption(items.Items[i].Caption.Text);
                }
            }
            // Stores the cursor for the next LoadMore; a null NextMaxId is stored as null.
            _maxId = items?.NextMaxId;
            // Raised again after the await so bindings re-read Items once the fetch has finished.
            RaisePropertyChanged(() => Items);
            if (items?.Items != null)
            {
                ret.AddRange(items.Items);
            }

            IsBusy = false;
            HasNoItems = !ret.Any();
            // Reassigning the same item re-runs the setter, refreshing Title and Address and
            // raising their change notifications.
            Location = Location;
            return ret;

        }

        public override Task InitializeAsync(object navigationData)
        {
            // navigationData must be an object array whose first element is the location Item; its
            // Pk becomes the search query.
            var item = (navigationData as object[]).FirstOrDefault() as Item;
            SearchQuery = item.Location.Pk.ToString();
            Location = item;
            LoadData();
            return base.InitializeAsync(navigationData);
        }
    }
}
