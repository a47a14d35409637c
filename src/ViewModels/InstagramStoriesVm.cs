/*
 * Two view models for a stories viewer: one lists accounts from the stories feed and one steps
 * through a single account's story items. InstagramStoriesVm loads the feed tray into StoriesModel
 * entries when constructed and marks them seen from a static list shared by all instances for the
 * life of the process. It navigates to InstagramStoryVm with the user id. InstagramStoryVm fetches
 * that user's stories in InitializeAsync, then moves a zero-based index over Item.Items,
 * rebuilding CurrentItem and the next and previous flags on each step.
 */
using Datacollector.Insta;
using Instagram.Api.Private.Client.TimeLine.UserStories;
using Instagram.Api.Private.Client.TimeLine.UserStories.User;
using TelraRo.Models;
using TelraRo.Services;
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels.Base;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Stories = Instagram.Api.Private.Client.TimeLine.UserStories.User.Stories;

namespace TelraRo.ViewModels
{
    public class InstagramStoriesVm : Pinn2ViewModel
    {        
        public NotifyTaskCompletion<List<StoriesModel>> Users { get; set; }
        public ICommand CreateStory => _createStoryCommand ?? (_createStoryCommand = new Command(OpenInstagramStory));
        void OpenInstagramStory()
        {
            DependencyService.Get<IInstagramRepostService>().OpenCamera();
        }

        /// <summary>
        /// The getter returns null, so a binding reading it back sees no selection; setting a
        /// non-null value acts as a tap that opens that account's stories.
        /// </summary>
        public StoriesModel SelectedItem
        {
            get => null;
            set
            {
                if (value != null)
                {
                    NavigateToItemPage(value);
                }
            }
        }
        async void NavigateToItemPage(StoriesModel value)
        {
            //mimic seen story
            if (SeenStories.All(a => a.UserId != value.UserId))
            {
                // SeenStories is static, so seen marks survive new instances of this view model
                // and feed reloads; an entry is added once per UserId.
                SeenStories.Add(value);
            }
            // Also marks the entry in the loaded list, so the current screen shows it as seen
            // without reloading.
            Users.Result.First(a => a.UserId == value.UserId).IsSeen = true;
            RaisePropertyChanged(() => Users.Result.First(a => a.UserId == value.UserId).IsSeen);
            RaisePropertyChanged(() => Users);
            // A navigation failure shows a generic alert rather than escaping this async void
            // method, where nothing could await it.
            try
            {
                await NavigationService.NavigateToAsync<InstagramStoryVm>(
                           value.UserId);
            }
            catch (Exception)
            {
                await DialogService.ShowAlertAsync("something went wrong", Settings.BrandName(), "ok");
            }
        }
        /// <summary>
        /// Loading starts in the constructor; NotifyTaskCompletion exposes the task's result to
        /// bindings once it finishes.
        /// </summary>
        public InstagramStoriesVm(IEngine instaApiEngine)
        {
            this.instaApiEngine = instaApiEngine;
            Users = new NotifyTaskCompletion<List<StoriesModel>>(LoadStories());
        }        
        async Task<List<StoriesModel>> LoadStories()
        {
            // The tip is awaited, so the feed request starts only after the alert task completes.
            if (VersionTracking.IsFirstLaunchEver)
            {
                await DialogService.ShowAlertAsync("Watch your friends Instagram stories, without them knowing", "TIPS", "Ok");
            }
            RaisePropertyChanged(() => Users);
            data = await instaApiEngine.GetStoriesFeed();
            // Each tray entry is keyed by the user's Pk as a string, and IsSeen is looked up in
            // the shared seen list by that same string id.
            return data.Tray.Select(a => new StoriesModel()
            {
                Username = a.User.Username,
                Image = a.User.ProfilePicUrl.ToString(),
                IsSeen = SeenStories.Any(b=>b.UserId.Equals(a.User.Pk.ToString())),
                UserId = a.User.Pk.ToString()
            })
                .ToList();
        }
        Instagram.Api.Private.Client.TimeLine.UserStories.Stories data;
        private IEngine instaApiEngine;
        private ICommand _createStoryCommand;
        private static List<StoriesModel> SeenStories = new List<StoriesModel>();
    }

    /// <summary>
    /// Shows one account's story items one at a time; index starts at -1 so the first ShowNextPost
    /// in InitializeAsync lands on item 0.
    /// </summary>
    public class InstagramStoryVm : Pinn2ViewModel
    {
        private ICommand _nextPostCommand;

        public Stories Item { get; set; }
        public bool ShowNext
        {
            get => showNext; set
            {
                showNext = value;
                RaisePropertyChanged(() => ShowNext);
            }
        }

        public bool ShowPrev
        {
            get => showPrev; set
            {
                showPrev = value;
                RaisePropertyChanged(() => ShowPrev);
            }
        }
        public PostFlatMediaInfo CurrentItem
        {
            get => _currentItem; set
            {
                _currentItem = value;
                RaisePropertyChanged(() => CurrentItem);
            }
        }
        public string SlideMessage
        {
            // Shows a one-based position over the count, e.g. index 0 of 3 items gives "1/3";
            // before loading, index -1 and no Item give "0/0".
            get => $"{index + 1}/{Item?.Items?.Count ?? 0}";
        }
        public ICommand NextPost => _nextPostCommand ?? (_nextPostCommand = new Command(ShowNextPost));
        public ICommand PrevPost => _prevPost ?? (_prevPost = new Command(ShowPrevPost));
        public ICommand DownloadPost => _downloadPost ?? (_downloadPost = new Command(DownloadStory));
        /// <summary>
        /// After confirmation, downloads the image URL for an image or the video URL otherwise; the
        /// toast stays 2 seconds for images and 4 for videos.
        /// </summary>
        private async void DownloadStory()
        {
            if (await DialogService.GetInstance().ConfirmAsync("", "Download Story?", "ok", "cancel"))
            {
                await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
                var downloadManager = CrossDownloadManager.Current;
                downloadManager.SaveInAppFolder = false;
                var file = downloadManager.CreateDownloadFile(CurrentItem.IsImage ? CurrentItem.ImageUrl : CurrentItem.VideoUrl);
                downloadManager.Start(file,
                    true);
                DialogService.GetInstance().Toast("Download Started", TimeSpan.FromSeconds(CurrentItem.IsImage ? 2 : 4));
            }
        }

        /// <summary>
        /// navigationData is read as an object array whose first element is the user id string; any
        /// failure while loading navigates back, and IsBusy is cleared on both paths.
        /// </summary>
        public override async Task InitializeAsync(object navigationData)
        {
            try
            {
                IsBusy = true;
                Item = await instagram.GetStoriesFeed((navigationData as Object[]).First() as string);
                // Moves index from -1 to the first item and sets the control flags.
                ShowNextPost();
            }
            catch (Exception e)
            {
                await NavigationService.NavigateBackAsync();
            }
            IsBusy = false;
            RaisePropertyChanged(() => Item);
        }
        int index = -1;
        public InstagramStoryVm(IEngine engine)
        {
            instagram = engine;
            // Both controls start visible and are set from index by ShowControls once stories
            // load.
            ShowNext = true;
            ShowPrev = true;
        }
        void ShowPrevPost()
        {
            // At the first item index does not move, but the controls are still refreshed.
            if (index > 0)
            {
                index--;
                SetVisibleStory();
            }
            ShowControls();
        }
        /// <summary>
        /// Flattens the item at index into CurrentItem from its first video version and first image
        /// candidate; a missing list or entry gives a null URL.
        /// </summary>
        void SetVisibleStory()
        {
            var item = Item.Items[index];
            CurrentItem = new PostFlatMediaInfo()
            {
                Id = item.Id,
                VideoUrl = item.VideoVersions?.FirstOrDefault()?.Url.ToString(),
                ImageUrl = item.ImageVersions2?.Candidates?.FirstOrDefault()?.Url.ToString(),
                Width = item.OriginalWidth,
                Height = item.OriginalHeight
            };
        }
        void ShowNextPost()
        {
            // Stops at the last item; with 3 items, index 2 stays 2 and only ShowControls runs.
            if (index < Item.Items.Count - 1)
            {
                index++;
                SetVisibleStory();
            }
            ShowControls();

        }
        /// <summary>
        /// Both flags come from index, so with a single item both are false; SlideMessage is raised
        /// here because it is computed and has no setter to notify from.
        /// </summary>
        void ShowControls()
        {
            ShowPrev = index > 0;
            ShowNext = index < Item.Items.Count - 1;
            RaisePropertyChanged(() => SlideMessage);
        }
        private ICommand _prevPost;
        private ICommand _downloadPost;
        private string _slideNumber;
        private PostFlatMediaInfo _currentItem;
        bool showNext;
        bool showPrev;
        IEngine instagram;
    }
}
