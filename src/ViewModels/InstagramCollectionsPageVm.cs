/*
 * Backs a page that lists the user's saved collections and searches their posts. The constructor
 * loads collections through LoadCollections, wrapped in NotifyTaskCompletion, and reloads them
 * whenever a RefreshCollections message arrives. Viewing a collection or running a search replaces
 * Items with a new NotifyTaskCompletion over a post list whose non-empty captions have been
 * rewritten by the text analyser. A search fetches the posts of each loaded collection, keeps
 * those whose caption, location address or username contains the query, stores them in
 * LastSearchResult and builds location choices that SelectedLocationDropDown then uses to filter
 * that stored list.
 */
using Datacollector.Insta;
using Instagram.Api.Private.Client;
using Instagram.Api.Private.Client.Collections;
using Instagram.Api.Private.Client.Collections.Posts;
using Instagram.Api.Private.Client.TimeLine;
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels.Base;
using TelraRo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace TelraRo.ViewModels
{
    public class InstagramCollectionsPageVm:Pinn2ViewModel
    {
        IEngine InstaApi;
        ITextAnalyser TextAnalyser;
        /// <summary>
        /// Null until the constructor's first RefreshPage; FindInCollections reads
        /// Collections.Result, so a search depends on this load having completed.
        /// </summary>
        public NotifyTaskCompletion<SavedCollectionsRespons> Collections { get; set; }
        string _searchQuery;
        string _searchMessage;
        string _selectedDropDownItem;
        bool _showSearchResult;
        bool _showDropDown;
        
        /// <summary>
        /// Setting ShowSearchResult also sets DontShowSearchResult to the opposite and notifies for
        /// both.
        /// </summary>
        public bool ShowSearchResult { get =>_showSearchResult;set {
                _showSearchResult = value;
                RaisePropertyChanged(() => ShowSearchResult);
                DontShowSearchResult = !value;
                RaisePropertyChanged(() => DontShowSearchResult);
            } }
        public bool DontShowSearchResult { get; set; }
        public bool ShowMessage { get; set; }
        /// <summary>
        /// Setting SearchMessage also sets ShowMessage to true for any non-empty text, so assigning
        /// an empty string hides the message.
        /// </summary>
        public string SearchMessage { get => _searchMessage; set {
                _searchMessage = value;
                RaisePropertyChanged(() => SearchMessage);
                ShowMessage =!string.IsNullOrEmpty(value);
                RaisePropertyChanged(() => ShowMessage);
            } }
        public NotifyTaskCompletion<List<MediaOrAd>> Items { get;set; }
        /// <summary>
        /// Holds the full list from the last FindInCollections; location filtering always starts
        /// from this list, not from the currently shown Items, so two filters in a row do not
        /// narrow each other.
        /// </summary>
        List<MediaOrAd> LastSearchResult { get; set; }
        public string SearchQuery { get => _searchQuery; set {
                _searchQuery = value;
                RaisePropertyChanged(() => SearchQuery);
                } }
        /// <summary>
        /// Choosing a location from the drop-down replaces Items with a filtered view of
        /// LastSearchResult.
        /// </summary>
        public string SelectedLocationDropDown { get => _selectedDropDownItem;
            set {
               FilterSearchResultByLocation(value);
                }
        }

        /// <summary>
        /// Blank values are ignored; "Show All" restores the full last result, and any other value
        /// keeps only posts whose location address equals it exactly, skipping posts without a
        /// location. Example: results at addresses A, B, A filtered by A leave two posts.
        /// </summary>
        private void FilterSearchResultByLocation(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return;
            RaisePropertyChanged(() => Items);

            if (value.Equals("Show All"))
            {
                // Task.Run wraps the already computed list so it fits NotifyTaskCompletion's
                // task-based constructor.
                Items = new NotifyTaskCompletion<List<MediaOrAd>>(Task.Run(async () =>
                {
                    return LastSearchResult;
                }));
                return;
            }
            Items = new NotifyTaskCompletion<List<MediaOrAd>>(Task.Run(async () =>
               {
                   return LastSearchResult.Where(a => a.Location!=null&&value.Equals(a.Location.Address)).ToList();
               }));
        }

        public List<string> DropDownItems { get; set; }
        public bool ShowDropDown { get => _showDropDown;set {
                _showDropDown = value;
                RaisePropertyChanged(() => ShowDropDown);
            } }
        ICommand _search,_viewCollection,_showCollections,_clearSearch,_gotoNextCarouselItem,_gotoPreviousCarouselItem;
        /// <summary>
        /// Finds the bound post by Id in the shown list and advances its carousel; Single throws if
        /// that Id is absent or appears more than once.
        /// </summary>
        public ICommand GotoNextCarouselItem => _gotoNextCarouselItem?? (_gotoNextCarouselItem = new Command(o =>
         {
             var item = Items.Result.Single(a => a.Id == (o as MediaOrAd).Id);
             int index = Items.Result.IndexOf(item);
             Items.Result[index].GoToNextItem();
         }));

        public ICommand GotoPreviousCarouselItem => _gotoPreviousCarouselItem ?? (_gotoPreviousCarouselItem = new Command(o =>
        {
            var item = Items.Result.Single(a => a.Id == (o as MediaOrAd).Id);
            int index = Items.Result.IndexOf(item);
            Items.Result[index].GoToPreviousItem();
        }));
        public ICommand Search => _search ?? (_search = new Command(()=>
        {
            Items = new NotifyTaskCompletion<List<MediaOrAd>>(FindInCollections());
        }));
        /// <summary>
        /// Only the query text is emptied; the shown results, message and drop-down stay as they
        /// are.
        /// </summary>
        public ICommand ClearSearch =>_clearSearch ?? (_clearSearch = new Command(()=> {
            SearchQuery = "";
        }));
        /// <summary>
        /// With forceRefresh false this hides results and the drop-down, clears the message and
        /// reuses the collections already loaded.
        /// </summary>
        public ICommand ShowCollections => _showCollections ?? (_showCollections = new Command(() =>
        {
            RefreshPage(false);
        }));
        public ICommand ViewCollection => _viewCollection ?? (_viewCollection = new Command(o =>
        {
            Items = new NotifyTaskCompletion<List<MediaOrAd>>(GetCollectionPostsAsync(o as Instagram.Api.Private.Client.Collections.Item));
        }));

        public InstagramCollectionsPageVm(IEngine instaApi,ITextAnalyser textAnalyser)
        {
            SearchQuery = "";
            TextAnalyser = textAnalyser;

            InstaApi = instaApi;
            RefreshPage();

            // Any RefreshCollections message sent with a Pinn2ViewModel sender forces a fresh load
            // of the collections.
            MessagingCenter.Instance.Subscribe<Pinn2ViewModel>(this, "RefreshCollections", (model) => {
                RefreshPage(true);
            });
        }
        /// <summary>
        /// Resets the search display, and starts a new load only when none exists yet or
        /// forceRefresh is true, so repeated calls without the flag make no further request.
        /// </summary>
        void RefreshPage(bool forceRefresh = false)
        {
            ShowDropDown = false;
            ShowSearchResult = false;
            SearchMessage = "";
            if (Collections == null|| forceRefresh)
            {
                Collections = new NotifyTaskCompletion<SavedCollectionsRespons>(LoadCollections());
            }
        }
        /// <summary>
        /// A failed fetch clears IsBusy and rethrows, so the returned task faults; media entries
        /// may be null, which the ?. checks in the caption loop skip.
        /// </summary>
        async Task<List<MediaOrAd>> GetCollectionPostsAsync(Instagram.Api.Private.Client.Collections.Item item) {
            IsBusy = true;
            RaisePropertyChanged(() => Items);
            SavedCollectionPostsRespons posts;
            try { posts = await InstaApi.GetCollectionPosts(item.CollectionId); }
            catch { IsBusy = false; throw; }
          var media =posts.Items.Select(a => a.Media).ToList();
            for (int i = 0; i < media.Count(); i++)
            {
                if (!string.IsNullOrEmpty(media[i]?.Caption?.Text))
                {
                    media[i].Caption.Text = TextAnalyser.AnalyseCaption(media[i].Caption.Text);
                }
            }
            ShowSearchResult = true;
            IsBusy = false;
            return media;
        }
        /// <summary>
        /// If the request throws or yields null, the finally sets the empty-state message before
        /// the exception propagates; a non-null result registers each collection's id and name with
        /// Settings.
        /// </summary>
        public async Task<SavedCollectionsRespons> LoadCollections()
        {
            SavedCollectionsRespons res = null;
            RaisePropertyChanged(() => Collections);
            try { 
             res= await InstaApi.GetUserCollections();
            }
            finally {
                if (res == null)
                {
                    SearchMessage = "Start bookmarking your favorite posts on Instagram. Search and access ur saved posts on pinn2 at any time.";
                }
            }
            if (res != null)
            {
                if (res.Items != null && res.Items.Any())
                {
                    foreach (var item in res.Items)
                    {
                        Settings.AddToCollections(item.CollectionId, item.CollectionName);
                    }
                }
            }
            return res;
        }
        public async Task<List<MediaOrAd>> FindInCollections()
        {
            // A blank query resets the page without reloading collections and returns an empty
            // list.
            if (string.IsNullOrWhiteSpace(SearchQuery)) {
                RefreshPage();
                return new List<MediaOrAd>();
            }
            DropDownItems = new List<string>();
            // Trimming writes back through the setter, so the bound text shows the trimmed query.
            SearchQuery = SearchQuery.Trim();
            IsBusy = true;
            RaisePropertyChanged(() => Items);
            List<MediaOrAd> medias = new List<MediaOrAd>();
            // Collections are fetched one after another; a collection whose fetch throws is
            // skipped rather than failing the whole search.
            foreach (var collection in Collections.Result.Items) {
                SavedCollectionPostsRespons posts =null;
                try
                {

                    posts = await InstaApi.GetCollectionPosts(collection.CollectionId);
                }
                catch {

                }
                if (posts != null)
                {
                    foreach (var post in posts.Items.Where(a => a.Media != null))
                    {
                        // Matching is a case-sensitive ordinal substring test, and the else-if
                        // chain adds a post once even when several fields match. Example: query
                        // "Paris" matches caption "Paris trip" but not "paris trip".
                        if (post.Media.Caption != null && post.Media.Caption.Text!=null && post.Media.Caption.Text.Contains(SearchQuery))
                        {
                            medias.Add(post.Media);
                        }else if(post.Media.Location != null && post.Media.Location.Address != null && post.Media.Location.Address.Contains(SearchQuery))
                        {
                            medias.Add(post.Media);
                        }
                        else if(post.Media.User.Username!=null &&post.Media.User.Username.Contains(SearchQuery))
                        {
                            medias.Add(post.Media);
                        }
                    }
                }
                posts = null;
            }
            for (int i = 0; i < medias.Count(); i++)
            {
                if (!string.IsNullOrEmpty(medias[i]?.Caption?.Text))
                {
                    medias[i].Caption.Text = TextAnalyser.AnalyseCaption(medias[i].Caption.Text);
                }
            }
            IsBusy = false;
            // No matches sets ShowSearchResult false and the "No Items Found!" message; any match
            // clears the message.
            ShowSearchResult = medias.Any();
            SearchMessage = ShowSearchResult ? "" : "No Items Found!";
            // Collects distinct non-blank addresses in result order; when any exist, "Show All" is
            // appended and the list reversed, putting it first. Example: results at A, B, A give
            // Show All, B, A.
            foreach (var media in medias)
            {
                if (!string.IsNullOrWhiteSpace(media.Location?.Address) && !DropDownItems.Any(a => a.Equals(media.Location.Address)))
                {
                    DropDownItems.Add(media.Location.Address);
                }
            }
            if (DropDownItems.Any())
            {
                DropDownItems.Add("Show All");
                DropDownItems.Reverse();
            }
            // DropDownItems is a plain auto-property filled after assignment, so its change
            // notification is raised here by hand.
            RaisePropertyChanged(() => DropDownItems);
            ShowDropDown = DropDownItems.Any();

            // Kept as the base list for every later location filter.
            LastSearchResult = medias;
            return medias;
        }
    }
}
