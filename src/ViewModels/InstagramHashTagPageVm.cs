/*
 * Shows the posts for one hashtag passed in as navigation data, with paging through the engine's
 * hashtag search. InitializeAsync sets the title and runs a fresh search. Later "LoadMore"
 * messages or the LoadMore command call SearchHashtag with loadMore true, which keeps the list and
 * continues from nextMaxId. Captions are analysed before each page is appended, and an empty page
 * sets SearchMessage to "No Posts Found", which also shows the message through ShowMessage.
 */
using Datacollector.Insta;
using Plugin.Media;
using Plugin.Media.Abstractions;
using TelraRo.ViewModels.Base;
using TelraRo.Services.Interfaces;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Plugin.Share;
using Plugin.Share.Abstractions;
using System.Collections.Generic;
using System.Linq;
using System;
using Instagram.Api.Private.Client.TimeLine;

namespace TelraRo.ViewModels
{
    public class InstagramHashTagPageVm : Pinn2ViewModel
    {
        public bool ShowUser { get { return _showUser; } set { 
                
                _showUser = value;

            RaisePropertyChanged(() => ShowUser); } }

        public ObservableRangeCollection<MediaOrAd> _feedItems;
        public ObservableRangeCollection<MediaOrAd> FeedItems { get => _feedItems; set { 
                
                _feedItems = value;
                RaisePropertyChanged(() => FeedItems);
            } }

        private IEngine instaApiEngine;

        private string nextMaxId = "";
        bool _showUser = true;
        private string _searchMessage, _title;
        /// <summary>
        /// Keeps ShowMessage in sync: an empty or whitespace message hides it, and any other text
        /// shows it.
        /// </summary>
        public string SearchMessage { get => _searchMessage; set {
                
                _searchMessage = value;
                RaisePropertyChanged(() => SearchMessage);
                ShowMessage = !string.IsNullOrWhiteSpace(value);
                RaisePropertyChanged(() => ShowMessage);
                

            } }

        public string Title { get => _title; set { 
                
                _title = value;
                RaisePropertyChanged(() => Title);
            } }
        private bool _showMessage;
        public bool ShowMessage { get => _showMessage; set { 
                
                _showMessage = value;
                RaisePropertyChanged(() => ShowMessage);
            } }


        /// <summary>
        /// The parameter is the bound post, matched by Id; Single throws unless exactly one post in
        /// FeedItems has that Id.
        /// </summary>
        public ICommand GotoNextCarouselItem => _gotoNextCarouselItem ?? (_gotoNextCarouselItem = new Command(o =>
        {
            var item = FeedItems.Single(a => a.Id == (o as MediaOrAd).Id);
            var index = FeedItems.IndexOf(item);
            FeedItems[index].GoToNextItem();
        }));
        ICommand _gotoNextCarouselItem;

        public ICommand GotoPreviousCarouselItem => _gotoPreviousCarouselItem ?? (_gotoPreviousCarouselItem = new Command(o =>
        {
            var item = FeedItems.Single(a => a.Id == (o as MediaOrAd).Id);
            var index = FeedItems.IndexOf(item);
            FeedItems[index].GoToPreviousItem();
        }));
        ICommand _gotoPreviousCarouselItem;

        public ICommand LoadMore => _loadMore ?? (_loadMore = new Command(async () => {

            // The last page has no cursor; an empty one would ask for the first page again.
            if (!string.IsNullOrEmpty(nextMaxId))
                await SearchHashtag(Hashtag, true);

        }));
        ICommand _loadMore;
        /// <summary>
        /// Remembers the tag from the last search, so LoadMore pages through the same tag.
        /// </summary>
        string Hashtag;

        public ICommand OpenInstagram => _openInstagram ?? (_openInstagram = new Command(() =>
        {
            OpenInstagramHashTagPage(Title);
        }));
        ICommand _openInstagram;

        ITextAnalyser TextAnalyser;
        /// <summary>
        /// Loads nothing itself; the first page comes from InitializeAsync. Setting SearchMessage
        /// to empty here also sets ShowMessage to false.
        /// </summary>
        public InstagramHashTagPageVm(IEngine instaApiEngine, ITextAnalyser TextAnalyser)
        {
            SearchMessage = "";
            ShowUser = false;
            this.TextAnalyser = TextAnalyser;
            FeedItems = new ObservableRangeCollection<MediaOrAd>();
            this.instaApiEngine = instaApiEngine;

            IsBusy = true;


            #region handle loadmore from bottom
            // Listens to messages from the user page type; a busy search causes the request to be
            // ignored.
            MessagingCenter.Subscribe<Views.InstagramUserPage>(this, "LoadMore", (Views.InstagramUserPage page) => {
                if (IsNotBusy)
                    LoadMore.Execute("");
            });
            #endregion


        }

        public override async Task InitializeAsync(object navigationData)
        {
            // Expects an object[] whose first element is the tag string. For example, "travel"
            // gives the title "#travel" and a search for "travel", since every '#' is removed
            // before the search.
            var hashtag = (navigationData as object[]).FirstOrDefault() as string;


            Title = "#" + hashtag;

           

            await SearchHashtag(hashtag.Replace("#", ""));

            Title = "#" + hashtag;
           

        }

        /// <summary>
        /// A fresh search clears the cursor and replaces FeedItems with a new collection, while a
        /// load-more call keeps both and continues from the stored cursor.
        /// </summary>
        async Task SearchHashtag(string hashtag, bool loadMore = false)
        {
            SearchMessage = "";
            
            IsBusy = true;

            RaisePropertyChanged(() => FeedItems);

            if (!loadMore)
            {
                nextMaxId = "";
                FeedItems = new ObservableRangeCollection<MediaOrAd>();
            }


            
            Hashtag = hashtag;
            List<MediaOrAd> items = new List<MediaOrAd>();
            // If the request fails, items stays an empty list and nextMaxId keeps its old value.
            try { 
                var tagSearchResult = await instaApiEngine.SearchHashTags(Hashtag, nextMaxId);
                nextMaxId = tagSearchResult.NextMaxId;
                items = tagSearchResult.Items;
            }
            catch(Exception ex)
            {
                // On failure items stays an empty list; the error is shown, then "No Posts Found".
                IsBusy = false;
                await DialogService.ShowAlertAsync("something went wrong", Settings.BrandName(), "ok");
            }

            if (items != null && items.Any())
            {
                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    if (item.Caption?.Text != null && item.Caption != null)
                    {

                        items[i].Caption.Text = TextAnalyser.AnalyseCaption(item.Caption.Text);
                        RaisePropertyChanged(() => FeedItems);
                    }
                }
            }

            // Runs even for an empty page, which leaves the list unchanged.
            FeedItems.AddRange(items, System.Collections.Specialized.NotifyCollectionChangedAction.Add);

            // Also applies when a load-more page comes back empty, so the message can appear below
            // posts that are already shown.
            if (!items.Any())
                SearchMessage = "No Posts Found";

            IsBusy = false;
        }

    }
  
}
