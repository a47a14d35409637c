/*
 * Loads and pages an Instagram account's posts for display. InitializeAsync reads a username and
 * an optional numeric id from the navigation array, looks up whichever one is missing, and starts
 * SearchPeople. SearchPeople fetches one page of posts plus the profile, runs each caption through
 * the text analyser and appends the items to FeedItems. The page's "LoadMore" message and the
 * LoadMore command reuse SearchingUserId and the nextMaxId cursor to append later pages, and
 * IsBusy holds off a new page request until the running one finishes. SearchMessage drives
 * ShowMessage, so empty and private results show a notice.
 */
using Datacollector.Insta;
using Instagram.Api.Private.Client.Posts;
using Instagram.Api.Private.Client.TimeLine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TelraRo.ViewModels.Base;
using TelraRo.Views;
using UniMvvm.ViewModels.Base;
using Xamarin.Forms;
using Instagram.Api.Private.Client;
using TelraRo.Services.Interfaces;

namespace TelraRo.ViewModels
{
    public class InstagramUserPageVm : Pinn2ViewModel
    {
        private readonly IEngine instaApiEngine;
        private readonly ITextAnalyser TextAnalyser;
        /// <summary>
        /// Holds the account whose feed is loaded, so that later LoadMore pages query the same
        /// account.
        /// </summary>
        private long SearchingUserId;
        private Instagram.Api.Private.Client.User _user;
        private string _searchMessage;
        private string _title;
        private bool _showMessage;
        bool _showUser = true;
        public ObservableRangeCollection<MediaOrAd> _feedItems;
        private ICommand _loadMore;
        private ICommand _openInstagram;
        private ICommand _gotoNextCarouselItem;
        private ICommand _gotoPreviousCarouselItem;
        /// <summary>
        /// Holds the paging cursor from the last response. It is emptied on each fresh search so
        /// the first page is requested, and it is replaced by each page's NextMaxId.
        /// </summary>
        private string nextMaxId = "";
        public bool ShowUser {
            get => _showUser;
            set
            {
                _showUser = value;
                RaisePropertyChanged(() => ShowUser);
            }

        }
        public Instagram.Api.Private.Client.User User
        {
            get => _user;
            set
            {
                _user = value;
                RaisePropertyChanged(() => User);
            }

        }
        public ObservableRangeCollection<MediaOrAd> FeedItems
        {
            get => _feedItems;
            set { _feedItems = value; RaisePropertyChanged(() => FeedItems); }
        }
        public string SearchMessage
        {
            get => _searchMessage;
            set
            {
                _searchMessage = value;
                RaisePropertyChanged(() => SearchMessage);
                // A non-blank message turns the notice on and an empty one hides it, so callers
                // only need to set SearchMessage.
                ShowMessage = !string.IsNullOrWhiteSpace(value);
                RaisePropertyChanged(() => ShowMessage);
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
        public bool ShowMessage
        {
            get => _showMessage;
            set
            {
                _showMessage = value;
                RaisePropertyChanged(() => ShowMessage);
            }
        }
        /// <summary>
        /// The command parameter is the tapped feed item. Single needs exactly one item with that
        /// Id in FeedItems, and the carousel step is applied to that list entry.
        /// </summary>
        public ICommand GotoNextCarouselItem => _gotoNextCarouselItem ?? (_gotoNextCarouselItem = new Command(o =>
        {
            var item = FeedItems.Single(a => a.Id == (o as MediaOrAd).Id);
            var index = FeedItems.IndexOf(item);
            FeedItems[index].GoToNextItem();
            return;
        }));
        /// <summary>
        /// Works like GotoNextCarouselItem but steps the matched item's carousel backward.
        /// </summary>
        public ICommand GotoPreviousCarouselItem => _gotoPreviousCarouselItem ?? (_gotoPreviousCarouselItem = new Command(o =>
        {
            var item = FeedItems.Single(a => a.Id == (o as MediaOrAd).Id);
            var index = FeedItems.IndexOf(item);
            FeedItems[index].GoToPreviousItem();
            return;
        }));
        public ICommand LoadMore => _loadMore ?? (_loadMore = new Command(() =>
        {
            // The last page has no cursor; an empty one would ask for the first page again.
            if (!string.IsNullOrEmpty(nextMaxId))
                SearchPeople(SearchingUserId, loadMore: true);
        }));
        /// <summary>
        /// Title holds the username shown on the page, and that is the value handed to
        /// OpenInstagramPage.
        /// </summary>
        public ICommand OpenInstagram => _openInstagram ?? (_openInstagram = new Command(() =>
        {
            OpenInstagramPage(Title);
        }));
        public InstagramUserPageVm(IEngine instaApiEngine, ITextAnalyser TextAnalyser)
        {
            // Assigning through the property also sets ShowMessage to false.
            SearchMessage = "";
            this.TextAnalyser = TextAnalyser;
            FeedItems = new ObservableRangeCollection<MediaOrAd>();
            this.instaApiEngine = instaApiEngine;
            // Starting busy means the page's "LoadMore" messages are ignored until the first
            // SearchPeople call clears IsBusy.
            IsBusy = true;
            // The IsNotBusy check stops a second page request from starting while one is still in
            // flight.
            MessagingCenter.Subscribe<InstagramUserPage>(this, "LoadMore", (page) =>
            {
                if (IsNotBusy)
                {
                    LoadMore.Execute("");
                }
            });
        }
        /// <summary>
        /// Fetches one page for userId. With loadMore false it first clears the cursor and replaces
        /// FeedItems; otherwise it appends to the existing list. It is async void, so callers
        /// continue before the request completes, and its failures are handled only here.
        /// </summary>
        private async void SearchPeople(long userId, bool loadMore = false)
        {
            SearchMessage = "";
            IsBusy = true;
            RaisePropertyChanged(() => FeedItems);
            if (!loadMore)
            {
                nextMaxId = "";
                FeedItems = new ObservableRangeCollection<MediaOrAd>();
            }
            SearchingUserId = userId;
            // Starts empty, so a failed request leaves nothing to add.
            List<MediaOrAd> items = new List<MediaOrAd>();
            try
            {

                UserPostsModel posts = await instaApiEngine.GetUserImages(SearchingUserId, nextMaxId);
                // Profile data is read for the searched account, so an empty page or a private
                // account with no item list still shows it.
                var user = await instaApiEngine.GetByUserId(SearchingUserId.ToString());
                User = user.User;
                nextMaxId = posts.NextMaxId;
                items = posts.Items;
                ShowUser = true;
            }
            catch (Exception ex)
            {
                // After the alert, execution continues with the empty list, so "No Posts Found" is
                // also set.
                IsBusy = false;
                await DialogService.ShowAlertAsync("something went wrong", Settings.BrandName(), "ok");
            }

            if (items != null && items.Any())
            {
                for (int i = 0; i < items.Count; i++)
                {
                    // Each caption text is replaced in place by the analyser's output before the
                    // items reach FeedItems.
                    var caption = items[i].Caption;

                    if (caption != null && caption?.Text != null)
                    {
                        items[i].Caption.Text = TextAnalyser.AnalyseCaption(caption.Text);
                        RaisePropertyChanged(() => FeedItems);
                    }
                }
            }

            FeedItems.AddRange(items);
            // A null item list gets the private-account message, and an empty list gets the
            // no-posts message.
            if (items == null)
            {
                SearchMessage = "This Account Is Private";
            }
            else if (!items.Any())
            {
                SearchMessage = "No Posts Found";
            }
            IsBusy = false;
        }
        /// <summary>
        /// navigationData is expected to be an object array. Its first element is the username, and
        /// its last element, when it is a long, is the account id; either one may be missing.
        /// </summary>
        public async override Task InitializeAsync(object navigationData)
        {
            string username = "";
            long userId = 0;
            try
            {
                // If the argument is not an array, the empty catch swallows the cast error and
                // username stays empty.
                username = ((object[])navigationData).FirstOrDefault() as string;
            }
            catch { }
            Title = username;
            try
            {
                // Example: { "name", 42L } gives userId 42, while { "name" } gives 0 because its
                // last element is the string.
                userId = ((object[])navigationData).Last() is long ? (long)((object[])navigationData).Last() : 0;
            }
            catch { }

            // With neither a username nor an id, nothing is loaded and the page stays as it was
            // constructed.
            if (string.IsNullOrWhiteSpace(username) && userId == 0)
            {
                return;
            }

            Title = username;
            try
            {
                // Without an id, the username match (in any case) from the search supplies it; with
                // an id, the title is replaced by the account's real username.
                if (userId == 0)
                {
                    var userData = await instaApiEngine.SearchUsers(username);
                    // If no search result matches, user is null and reading pk throws, which lands
                    // in the catch below.
                    var user = userData.users.FirstOrDefault(a => a.username.Equals(username, StringComparison.OrdinalIgnoreCase));
                    userId = user.pk;
                }
                else
                {
                    var user = await instaApiEngine.GetByUserId(userId.ToString());
                    Title = user.User.Username;
                }
                // Started without awaiting, so this method returns while the feed is still
                // loading.
                SearchPeople(userId);
            }
            catch
            {
                IsBusy = false;
                SearchMessage = "User Not Found";
            }
        }
    }
}
