/*
 * Shows a paged feed of posts from the engine's hashtag search for one fixed tag, runs each
 * caption through the text analyser, and appends the posts to FeedItems. Paging depends on the
 * nextMaxId cursor: LoadFeed asks for a page with the current cursor and stores the returned one,
 * and LoadMore continues only while that cursor is non-empty. The constructor loads the first
 * page, and a "LoadMore" message from the feed page loads further pages whenever the view model is
 * not busy. Other commands step through carousel posts, open the stories page, show a profile
 * action sheet, and restart the feed.
 */
using Datacollector.Insta;
using Instagram.Api.Private.Client.TimeLine;
using Plugin.Media;
using Plugin.Media.Abstractions;
using TelraRo.ViewModels.Base;
using TelraRo.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Plugin.Share;
using Plugin.Share.Abstractions;

namespace TelraRo.ViewModels
{
    public class InstagramFeedPageVm : Pinn2ViewModel
    {
        private const int MaxSearchPosts = 5000;

        /// <summary>
        /// Supplies each page of posts through SearchHashTags.
        /// </summary>
        private IEngine instaApiEngine;
        public bool IsResultNotBySearch { get; set; }
        /// <summary>
        /// Posts shown so far, in load order; LoadMoreItems appends each page to it in place.
        /// </summary>
        public ObservableRangeCollection<MediaOrAd> FeedItems { get; set; }

        /// <summary>
        /// Paging cursor for the next request: empty means the first page, and it is replaced after
        /// every successful LoadFeed call.
        /// </summary>
        private string nextMaxId = "";
        private string _searchQuery;
        public string SearchQuery
        {
            get => _searchQuery;
            set
            {
                _searchQuery = value;
                RaisePropertyChanged(() => SearchQuery);
            }
        }

        public ICommand OpenStoriesPage => _openStoriesPage ?? (_openStoriesPage = new Command(async () =>
        {
            await NavigationService.NavigateToAsync<InstagramStoriesVm>();

        }));

        public ICommand LoadMore => _loadMore ?? (_loadMore = new Command(() =>
        {
            // The last page has no cursor; an empty one would ask for the first page again.
            if (!string.IsNullOrEmpty(nextMaxId))
                LoadMoreItems();
        }));
        ICommand _loadMore;

        /// <summary>
        /// The parameter is the bound post, found again by Id; Single throws if no post or more
        /// than one post in FeedItems has that Id.
        /// </summary>
        public ICommand GotoNextCarouselItem => _gotoNextCarouselItem ?? (_gotoNextCarouselItem = new Command(o =>
        {
            var item = FeedItems.Single(a => a.Id == (o as MediaOrAd).Id);
            var index = FeedItems.IndexOf(item);
            FeedItems[index].GoToNextItem();
        }));
        ICommand _gotoNextCarouselItem;

        /// <summary>
        /// Works like GotoNextCarouselItem but moves the carousel back one item.
        /// </summary>
        public ICommand GotoPreviousCarouselItem => _gotoPreviousCarouselItem ?? (_gotoPreviousCarouselItem = new Command(o =>
        {
            var item = FeedItems.Single(a => a.Id == (o as MediaOrAd).Id);
            var index = FeedItems.IndexOf(item);
            FeedItems[index].GoToPreviousItem();
        }));
        ICommand _gotoPreviousCarouselItem;

        public ICommand Search => _search ?? (_search = new Command(() =>
        {
            SearchPeople(SearchQuery);
        }));
        ICommand _search;

        public ICommand Reset => _reset ?? (_reset = new Command(() =>
        {
            ResetSearch();
        }));
        ICommand _reset;

        /// <summary>
        /// Empties the list, cursor and query, then loads again; because the cursor is empty, this
        /// fetches the first page.
        /// </summary>
        void ResetSearch()
        {
            FeedItems = new ObservableRangeCollection<MediaOrAd>();
            nextMaxId = "";
            SearchQuery = "";
            LoadMoreItems();
        }

        public ICommand ProfileCommand => _profileCommand ?? (_profileCommand = new Command(ShowProfileOptions));
        ICommand _profileCommand;

        public ICommand ClearSearch => _clearSearch ?? (_clearSearch = new Command(() =>
        {
            SearchQuery = "";

        }));
        ICommand _clearSearch;

        ICommand _openStoriesPage;

        ITextAnalyser TextAnalyser;
        public InstagramFeedPageVm(IEngine instaApiEngine, ITextAnalyser TextAnalyser)
        {
            this.TextAnalyser = TextAnalyser;
            FeedItems = new ObservableRangeCollection<MediaOrAd>();
            this.instaApiEngine = instaApiEngine;

            SearchQuery = "";

            // Starts in the busy state, because the first page is requested from the constructor.
            IsBusy = true;

            #region handle loadmore from bottom
            // The feed page sends "LoadMore" near the bottom of the list; the IsNotBusy check
            // stops overlapping requests that would reuse the same cursor.
            MessagingCenter.Subscribe<Views.InstagramFeedPage>(this, "LoadMore", (Views.InstagramFeedPage page) =>
            {
                if (IsNotBusy)
                    LoadMore.Execute("");

            });
            #endregion

            LoadMoreItems();

            CheckTutorials();
        }

        /// <summary>
        /// Builds the action sheet and compares the chosen label against each button name; a result
        /// that matches none of them, such as a cancel, does nothing. The tutorial entry is added
        /// only on Android.
        /// </summary>
        async void ShowProfileOptions()
        {
            string openInstagramButtonName = "Open Instagram";
            string tutorialtitle = "Tutorial";
            string upgradeButtonName = Settings.BrandName() + " Business Account";
            string logoutbuttonName = "Log out";

            var list = new List<string>() { openInstagramButtonName };

            if (Device.RuntimePlatform == Device.Android)
                list.Add(tutorialtitle);

            list.Add(logoutbuttonName);
            
            var action = await DialogService.GetInstance()
                    .ActionSheetAsync("",
                                        "Cancel",
                                        "",
                                        actions: list.ToArray());

            if (action.Equals(openInstagramButtonName))
            {


                // Android opens the web profile in a browser, while other platforms pass the
                // stored username to the repost service, if one is registered.
                string username = await Xamarin.Essentials.SecureStorage.GetAsync("instaUsername");

                if (Device.RuntimePlatform.Equals(Device.Android))
                {
                    await Xamarin.Essentials.Browser.OpenAsync(string.Format("https://www.instagram.com/{0}", username));
                }
                else
                {
                    DependencyService.Get<IInstagramRepostService>()?.OpenProfile(username);
                }

            }
            else if (action.Equals(upgradeButtonName))
            {
                await Xamarin.Essentials.Browser.OpenAsync("https://subscriptions.example/Subscriptions/ViewSubscriptions", Xamarin.Essentials.BrowserLaunchMode.SystemPreferred);
            }
            else if (action.Equals(logoutbuttonName))
            {
                // Logging out overwrites both stored credentials with a single space, deletes the
                // saved auth, then closes the app through the platform service when it exists.
                await Xamarin.Essentials.SecureStorage.SetAsync("instaUsername", " ");
                await Xamarin.Essentials.SecureStorage.SetAsync("instaPassword", " ");
                await Settings.DeleteAuth();
                DependencyService.Get<ICloseApplication>()?.CloseApplication();
            }
            else if (action.Equals(tutorialtitle))
            {
                await Xamarin.Essentials.Browser.OpenAsync(Settings.TutorialVideo(), Xamarin.Essentials.BrowserLaunchMode.External);
            }
        }

        /// <summary>
        /// Static, so the tip is shown at most once per process, even if the view model is created
        /// again.
        /// </summary>
        static bool showedTutorial = false;
        void CheckTutorials()
        {
            if (Xamarin.Essentials.VersionTracking.IsFirstLaunchEver)
            {

                // Runs only on the first launch ever; the callback returns false on both paths, so
                // the timer fires once, after three seconds.
                Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                {
                    if (showedTutorial)
                    {
                        return false;
                    }
                    // The alert is posted to the main thread because timer callbacks are not
                    // guaranteed to run there.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DialogService.ShowAlertAsync("Screenshop the posts, tap on words to copy and search online, download , repost , search images on web , and many more features", "Tips", "Ok");
                    });
                    showedTutorial = true;
                    return false;

                });
            }
        }
        /// <summary>
        /// Loads the next page and appends it; errors are written to the console and shown, and
        /// IsBusy is reset either way so paging can resume.
        /// </summary>
        async void LoadMoreItems()
        {
            IsBusy = true;

            try
            {
                var result = await LoadFeed();

                var list = result.ToList();
                // Null posts get through the ?. checks here and are removed before the page is
                // appended; captions with empty text are left unchanged.
                for (var i = 0; i < list.Count(); i++)
                {
                    if (!string.IsNullOrEmpty(list[i]?.Caption?.Text))
                    {
                        list[i].Caption.Text = TextAnalyser.AnalyseCaption(list[i].Caption.Text);
                    }
                }

                // Appends the whole page with a single Add notification instead of one per post.
                FeedItems.AddRange(
                    list.Where(a => a != null),
                    System.Collections.Specialized.NotifyCollectionChangedAction.Add);

                RaisePropertyChanged(() => FeedItems);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                await DialogService.ShowAlertAsync("something went wrong", Settings.BrandName(), "ok");
            }

            // Reached after both success and failure, so a failed page does not leave paging
            // locked.
            IsBusy = false;
        }

        /// <summary>
        /// Always searches the same tag with the current cursor, then advances the cursor to the
        /// returned NextMaxId. If the call throws, the cursor is unchanged, and the caller's catch
        /// path resets IsBusy.
        /// </summary>
        public async Task<IEnumerable<MediaOrAd>> LoadFeed()
        {
            IsBusy = true;
            var tagSearchResult = await instaApiEngine.SearchHashTags("influencer", nextMaxId);
            nextMaxId = tagSearchResult.NextMaxId;
            IsBusy = false;
            return tagSearchResult.Items;
        }
    }
}
