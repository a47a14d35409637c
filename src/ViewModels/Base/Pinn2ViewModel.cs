/*
 * View-model base for a feed of Instagram media items. It offers commands to like a post, save it
 * to a collection, share, download, repost or copy its caption, open the post, its video or its
 * author, and run image searches. Each command is built on first read and then cached in its
 * backing field, and most handlers cast the command parameter to MediaOrAd. Display width goes
 * from one static display-change handler, through MessagingCenter, into each instance's
 * ScreenWidth. Tapped text goes to OpenUrl(string), which sends links to an action sheet or the
 * browser and toggles plain words in SelectedWords; that list is rebuilt into SelectedSentence,
 * which OpenUrlRepository navigates with.
 */
using Acr.UserDialogs;
using Datacollector.Insta;
using HtmlAgilityPack;
using Instagram.Api.Private.Client.AccountClient;
using Instagram.Api.Private.Client.Base;
using Instagram.Api.Private.Client.TimeLine;
using Newtonsoft.Json;
using TelraRo.Models;
using TelraRo.Services;
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Share;
using Plugin.Share.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using UniMvvm.ViewModels;
using UniMvvm.ViewModels.Base;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace TelraRo.ViewModels.Base
{
    public class Pinn2ViewModel : ViewModelBase
    {
        /// <summary>
        /// Static, so the display-change handler is attached once per process, not once per
        /// instance; it hands the width on through MessagingCenter.
        /// </summary>
        static bool Started = false;
        private double _screenWidth;
        static object objectLock = new object();
         bool _showSelectedWords;
        string _selectedSentence;
        IEngine instaApi;
        /// <summary>
        /// The engine is resolved from ViewModelLocator on first access and kept, so later calls
        /// reuse the same instance.
        /// </summary>
        IEngine InstaApi => instaApi ?? (instaApi = ViewModelLocator.Instance.Resolve<IEngine>());
        /// <summary>
        /// Backing fields for the lazily created commands; each stays null until its property is
        /// first read.
        /// </summary>
        ICommand _share,_shopSimilarItems,_googleImageSearch,_openUrlRepository,_resetSelectedSentence,_openInstagramPost,_openUserPage,_openVideo,_bookMarkInstaPost,_likePost;
        /// <summary>
        /// Words the user has tapped, in tap order; that order sets the word order of
        /// SelectedSentence.
        /// </summary>
        List<string> SelectedWords=new List<string>();
        

        /// <summary>
        /// Only the first instance subscribes to MainDisplayInfoChanged; every instance hears the
        /// new width through MessagingCenter, which holds it weakly.
        /// </summary>
        public Pinn2ViewModel()
		{
            if (!Started)
            {
                DeviceDisplay.MainDisplayInfoChanged += (sender, args) =>
                {
                    MessagingCenter.Send(Application.Current, "Pinn2-DisplayWidth", args.DisplayInfo.Width);
                };
				Started = true;
			}
            // Every instance subscribes, so a width sent by the static handler updates all live
            // view models at once.
            MessagingCenter.Subscribe<Application, double>(this, "Pinn2-DisplayWidth", (sender, width) => ScreenWidth = width);

			// Seeds the width from the current display so it is valid before any change event
			// arrives.
			ScreenWidth = DeviceDisplay.MainDisplayInfo.Width;
		}

        public bool ShowSelectedWords { get => _showSelectedWords; set { _showSelectedWords = value; RaisePropertyChanged(() => ShowSelectedWords); } }
        public double ScreenWidth { get=>_screenWidth; set { _screenWidth = value; RaisePropertyChanged(() => ScreenWidth); } }
        public ICommand Share => _share ?? (_share = new Command(ShareAction));
        /// <summary>
        /// The parameter must be a boxed long or null; null becomes an empty string id. A failure
        /// from Like is shown.
        /// </summary>
        public ICommand LikePost => _likePost ?? (_likePost = new Command(async o =>
        {
            try
            {
                await InstaApi.Like(((long?)o).ToString());
            }
            catch (Exception e)
            {
                await DialogService.ShowAlertAsync("something went wrong", Settings.BrandName(), "ok");
            }
        }));
        public ICommand BookMarkInstaPost => _bookMarkInstaPost ?? (_bookMarkInstaPost = new Command(AddToInstaCollection));
        async void AddToInstaCollection(object o)
        {
            // Later steps read item.Pk.Value, so the parameter has to be a MediaOrAd with a Pk.
            var item = o as MediaOrAd;
            // The sheet shows the collection names taken from the values of Settings.Collections,
            // with the create option appended last. For example, "Trips" and "Food" give ["Trips",
            // "Food", "Add to a new collection"].
            var names=Settings.Collections.Values.ToList();
            var createCommand = "Add to a new collection";
            
            names.Add(createCommand);
            // A result that is neither the create option nor a listed name, such as the cancel
            // button, matches no branch, so nothing happens.
            var res = await DialogService.GetInstance().ActionSheetAsync("", "Cancel", "", null, names.ToArray());
            if (res.Equals(createCommand))
            {
                var result=await DialogService.GetInstance().PromptAsync(new PromptConfig
                {

                    InputType = Acr.UserDialogs.InputType.Default,
                    Title = "Collection name"
                }, null);
                // A cancelled prompt creates nothing.
                if (result.Ok)
                {
                    // A new collection is created with the typed name and the post id, so the post
                    // is its first item.
                    await InstaApi.CreateCollection(result.Text, item.Pk.Value.ToString());
                    DialogService.GetInstance().Toast("Saved to "+result.Text, TimeSpan.FromSeconds(2));
                    // Settings.Collections is not changed here; subscribers to RefreshCollections
                    // have to reload it.
                    MessagingCenter.Send(this as Pinn2ViewModel, "RefreshCollections");
                }
            }
            else if (names.Any(a => a.Equals(res)))
            {
                // The collection key is found by reverse lookup on the name. Single throws if two
                // collections share that name.
                await InstaApi.AddToCollection((Settings.Collections.Single(a => a.Value.Equals(res)).Key), item.Pk.Value.ToString());
                DialogService.GetInstance().Toast("Saved to " + res, TimeSpan.FromSeconds(2));
            }
        }
        public async void ShareAction(object o)
        {
            var item = o as MediaOrAd;
            // A post counts as a video when it has a duration; this picks the download label and
            // the file type.
            var isVideo=item.VideoDuration.HasValue;
            var shareCommand = "Share";
            var downloadCommand = "Download ";
            var repostCommand = "Repost";
            var copyCaptionCommand = "Copy caption";
            var reportCommand = "Report...";
            // When video downloads are not allowed, video posts are treated as images, so the
            // download saves the image.
            if (!Settings.CanDownloadVideos())
            {
                isVideo = false;
            }
            // Gives "Download video" or "Download image"; the comparison further down uses this
            // same string.
            downloadCommand+= isVideo ? "video" : "image";
            // iOS offers only share and report; other platforms also get download, repost and copy
            // caption.
            var res = Device.RuntimePlatform == "iOS" ?  await DialogService.GetInstance().ActionSheetAsync("Select an option", "Cancel", "", null, shareCommand, reportCommand)
                : await DialogService.GetInstance().ActionSheetAsync("Select an option", "Cancel", "", null, shareCommand,downloadCommand, repostCommand, copyCaptionCommand, reportCommand);
            if (res.Equals(shareCommand))
            {
                // If sharing is not supported on the device, choosing share does nothing.
                if (CrossShare.IsSupported)
                {
                    await CrossShare.Current.Share(new ShareMessage
                    {
                        Title = item.User.Username,
                        Text = "",
                        Url = "https://www.instagram.com/p/" + item.Code + "/"
                    });
                }
            }else if (res.Equals(reportCommand))
            {
                await DialogService.ShowAlertAsync("Pinn2 displays Instagram contents of user's posts.Please report any abusive content to Instagram directly by pressing report button on their Instagram post. Thank you", "REPORT", "Report on Instagram");
                await OpenUrl("https://www.instagram.com/p/" + item.Code + "/");
            }
            else if (res.Equals(downloadCommand))
            {
                await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
                // Saved outside the app folder. Video is used only when isVideo survived the
                // setting check above.
                await DownloadPost(item, isVideo, false);
            } 
            else if (res.Equals(copyCaptionCommand))
            {
                var document = new HtmlDocument();
                // The caption is wrapped in a div so that markup in it parses; a null caption
                // gives an empty div and so an empty copied text.
                document.LoadHtml("<div>"+item.Caption?.Text+"</div>");
                await Clipboard.SetTextAsync(document.DocumentNode.InnerText??"");
                await DialogService.ShowAlertAsync("The caption is copied to your clipboard", Settings.BrandName(), "ok");
            }
            else if (res.Equals(repostCommand))
            {
                // Only the storage status decides whether a repost goes ahead; permission is
                // requested only when it is not already granted.
                var stat = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
                if (stat != PermissionStatus.Granted)
                {
                    var data = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    // The requested status is used only when the result dictionary holds it;
                    // otherwise the earlier status stands.
                    if (data.ContainsKey(Permission.Storage))
                    {
                        stat = data[Permission.Storage];
                    }
                }


                if (stat== PermissionStatus.Granted)
                {
                    // For a repost the image is always downloaded, into the app folder, and the
                    // returned file is used at once while its download may still be running.
                    var file = await DownloadPost(item, false, true);
                    await DialogService.ShowAlertAsync(Device.RuntimePlatform == "Android" ? Settings.RepostMessage() : Settings.RepostMessageIphone(isVideo), "REPOST", "Open Instagram");
                    // Builds "#Repost @user caption  - suffix". A caption that fails to parse
                    // becomes null and adds nothing to the text.
                    await Clipboard.SetTextAsync("#Repost @" + item.User.Username + " " + ConvertHtmlToText(item?.Caption?.Text) + "  - " + Settings.InstagramDownloadPinn2Caption());
                    // Each pass shows an alert and waits for it to be dismissed before checking
                    // the download status again.
                    while (file.Status == DownloadFileStatus.RUNNING)
                    {
                        await DialogService.ShowAlertAsync("Try again in less than 5 senconds until the post is downloaded completely", "Downloading", "Try Again");
                    }
                    if (Device.RuntimePlatform == "Android")
                    {
                        // Android shares the downloaded file path together with the post id; other
                        // platforms only open the camera.
                        DependencyService.Get<IInstagramRepostService>().ShareImage(file.DestinationPathName, item.Pk.Value.ToString(), true);
                    }
                    else
                    {
                        DependencyService.Get<IInstagramRepostService>().OpenCamera();
                    }
                }
            }
           
        }

        /// <summary>
        /// Returns the tag-free text of the markup, or null if parsing throws for any reason.
        /// </summary>
        string ConvertHtmlToText(string html)
        {
            try
            {
                var document = new HtmlDocument();
                document.LoadHtml(html);
                return document.DocumentNode.InnerText;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Starts the download and returns the file handle without waiting for it to finish, so
        /// callers check its Status. A video uses the first video version's URL, an image the
        /// default image URL.
        /// </summary>
        async Task<IDownloadFile> DownloadPost(MediaOrAd item, bool isVideo,bool saveInAppFolder)
        {
            var urlToCheck = isVideo ? item.VideoVersions.FirstOrDefault().Url.ToString() : item.DefaultImage.Url.ToString();
            IDownloadManager downloadManager = CrossDownloadManager.Current;
            // This is set on the download manager, not on the file, so it also applies to later
            // downloads.
            downloadManager.SaveInAppFolder = saveInAppFolder;
            var file = downloadManager.CreateDownloadFile(urlToCheck);
            downloadManager.Start(file, true);
            if (isVideo)
            {
                // Only video downloads announce that they have started; images start silently.
                await DialogService.ShowAlertAsync("", "Download started", "ok");
            }
            return file;
        }
        public ICommand OpenInstagramPost => _openInstagramPost ?? (_openInstagramPost = new Command(async o =>
        {
            var item = o as MediaOrAd;
            // The post is opened through the platform service by its short code, not by URL.
            DependencyService.Get<IInstagramRepostService>().OpenPost(item.Code);
        }));

        public ICommand OpenVideo => _openVideo ?? (_openVideo = new Command(async o =>
        {
            var item = o as MediaOrAd;
            // Items with no video versions are ignored. Otherwise the first version's URL is
            // played.
            if (item.VideoVersions == null) return;
            // iOS plays the video in a web-view page and other platforms in a native player page.
            if (Device.RuntimePlatform.Equals("iOS"))
            {
                await NavigationService.NavigateToAsync<VideoWebViewPageVm>(item.VideoVersions.First().Url.ToString());
            }
            else
            {
                await NavigationService.NavigateToAsync<NativeVideoViewPageVm>(item.VideoVersions.First().Url.ToString());
            }
        }));
        public ICommand OpenUserPage => _openUserPage ?? (_openUserPage = new Command(async a =>
        {
            try
            {
                var user = (a as MediaOrAd).User;
                // The display name is the full name, or the username when the full name is empty;
                // the copy-and-search path uses it.
                var username = string.IsNullOrEmpty(user.FullName) ? user.Username : user.FullName;
                var openInstagramPage = "Browse on " + Settings.BrandName();
                var search = "Copy and search";
                var reportCommand = "Block";
                // The sheet title is always the username, whatever display name was chosen.
                var result = await DialogService.GetInstance().ActionSheetAsync(user.Username, "Cancel", "", null , openInstagramPage, search,reportCommand);
                if (result.Equals(openInstagramPage))
                {
                    await NavigationService.NavigateToAsync<InstagramUserPageVm>(user.Username);
                }
                else if (result.Equals(search))
                {
                    // The search page opens with the display name, which is then also placed on
                    // the clipboard.
                    await NavigationService.NavigateToAsync<UrlRepositoryPageVm>(username);
                    await Clipboard.SetTextAsync(username);
                }
                else if (result.Equals(reportCommand))
                {
                    await DialogService.ShowAlertAsync("Pinn2 connects you to Instagram user's. If you wish to block a user from contacting you or viewing  your content on Instagram Please block them directly on Instagram by pressing block button on your Instagram account and that will automatically block them on pinn2 as well", "REPORT", "Block on Instagram");
                    // This is the only option that leaves the app, opening the user's profile in
                    // the external browser.
                    await OpenUrl("https://www.instagram.com/" + user.Username, BrowserLaunchMode.External);
                }
            }
            catch
            {

            }
        }));
        public ICommand ShopSimilarItems => _shopSimilarItems ?? (_shopSimilarItems = new Command(async (o) =>
        {
            var item = o as MediaOrAd;
            // Without a default image, an alert is shown instead of the search.
            if(item?.DefaultImage!=null)
            await NavigationService.NavigateToAsync<SimilarImagesPageVm>(item.DefaultImage.Url.AbsoluteUri,true);
            else
                await DialogService.ShowAlertAsync("We cant use this post try another one", "", "ok");
        }));
        public ICommand GoogleImageSearch => _googleImageSearch ?? (_googleImageSearch = new Command(async (o) =>
        {
            var item = o as MediaOrAd;
            // Only the existence of the default image is checked; the search URL is built from the
            // post code. Code "abc" gives .../p/abc/media/?size=m&... as image_url.
            if (item?.DefaultImage != null)
                await NavigationService.NavigateToAsync<WebViewPageVm>("https://www.google.com/searchbyimage?image_url=" +
                "https://www.instagram.com/p/" + item.Code + "/media/?size=m&" +
                "encoded_image=&image_content=&filename=&hl=en");
            else
                await DialogService.ShowAlertAsync("We cant use this post try another one", "", "ok");
        }));
        public ICommand ResetSelectedSentence => _resetSelectedSentence ?? (_resetSelectedSentence = new Command(ResetSelectedWords));
        /// <summary>
        /// Drops the most recently tapped word. For example, ["red", "shoe"] becomes ["red"] and
        /// the sentence becomes " red ".
        /// </summary>
        void ResetSelectedWords()
        {
            if (SelectedWords.Count > 0)
            {
                SelectedWords.Remove(SelectedWords.Last());
            }
            // When the list is empty, the word bar is hidden. Otherwise ShowSelectedWords is left
            // as it was.
            if (SelectedWords.Count == 0)
            {
                SelectedWords = new List<string>();
                SelectedSentence = "";
                ShowSelectedWords = false;
            }
            else
            {
                SelectedSentence = "";
                foreach (var item in SelectedWords)
                {
                    // Each word is wrapped in spaces, so neighbouring words are separated by two
                    // spaces.
                    SelectedSentence += " " + item + " ";
                }
            }
        }
        public ICommand OpenUrlRepository => _openUrlRepository ?? (_openUrlRepository = new Command(async o =>
        {
            await NavigationService.NavigateToAsync<UrlRepositoryPageVm>(SelectedSentence);
        }));

        public string SelectedSentence { get => _selectedSentence; set { _selectedSentence = value; RaisePropertyChanged(() => SelectedSentence); } }
        
        async Task OpenUrl(string url, BrowserLaunchMode mode)
        {
            if (!url.ToLower().StartsWith("http"))
            {
                url = "http://" + url;
            }
            if (mode == BrowserLaunchMode.External)
            {
                 await Browser.OpenAsync(url, mode);
            }
            else { 
                await Browser.OpenAsync(url, mode);
            }
        }
        /// <summary>
        /// Opens the profile through the platform service.
        /// </summary>
        public void OpenInstagramPage(string input)
        {
            DependencyService.Get<IInstagramRepostService>().OpenProfile(input);
        }
        /// <summary>
        /// An https link opens as given. Anything else is treated as a tag: every '#' is removed
        /// and the tag page opens, so "#sun" opens .../explore/tags/sun.
        /// </summary>
        public async void OpenInstagramHashTagPage(string input)
        {
            if (input.ToLower().StartsWith("https://"))
            {
                await Browser.OpenAsync(input, BrowserLaunchMode.External);
            }
            else
            {
                await Browser.OpenAsync("https://www.instagram.com/explore/tags/" + input.Replace("#", ""), BrowserLaunchMode.External);
            }
        }
        /// <summary>
        /// Routes tapped text. Instagram links other than posts offer in-app browsing or a search,
        /// other links open in the external browser, and plain words toggle the word selection.
        /// </summary>
        public async Task OpenUrl(string input)
        {
            if (input.StartsWith("https://www.instagram.com") && !input.StartsWith("https://www.instagram.com/p/"))
            {
                var openCommand = "Browse on "+Settings.BrandName();
                var openInstagramPage = "Open in Instagram";
                var search = "Copy and search";
                var result = await DialogService.GetInstance().ActionSheetAsync("", "Cancel", "", null , openCommand, search);
                if (result == openInstagramPage)
                {
                    await OpenUrl(input, BrowserLaunchMode.External);
                }
                else if(result==search)
                {
                    // Searches with the last path segment, so .../someuser searches for
                    // "someuser".
                    await NavigationService.NavigateToAsync<UrlRepositoryPageVm>(input.Split('/').LastOrDefault());
                }else if(result.Equals(openCommand)&& input.Contains("/explore/tags"))
                {
                    await NavigationService.NavigateToAsync<InstagramHashTagPageVm>(input.Split('/').LastOrDefault());
                }else if (result.Equals(openCommand))
                {
                    await NavigationService.NavigateToAsync<InstagramUserPageVm>(input.Split('/').LastOrDefault());
                }

            }
            else if (input.StartsWith("http") || input.Contains(".com"))
            {

                await OpenUrl(input, BrowserLaunchMode.External);
            }
            else
            {
                // Tapping a word a second time removes it. For example, tapping "red", "shoe",
                // "red" leaves ["shoe"].
                if (SelectedWords.Contains(input))
                {
                    SelectedWords.Remove(input);
                }
                else
                {
                    SelectedWords.Add(input);
                }
                SelectedSentence = "";
                foreach (var item in SelectedWords)
                {
                    SelectedSentence += " " + item + " ";
                }
                // The word bar shows while at least one word is selected.
                ShowSelectedWords = SelectedWords.Count>0;
            }
        }

        /// <summary>
        /// Searches users and offers the hits along with a hashtag choice, then opens the page that
        /// is picked. IsBusy is cleared on every path after the first check.
        /// </summary>
        protected async void SearchPeople(string query)
        {
            if (String.IsNullOrWhiteSpace(query)) return;
            IsBusy = true;
            query = query.Trim();
            try
            {
                // Keeps at most the first two words, so "red summer dress" becomes "red summer".
                query = query.Split(' ').Take(2).Aggregate((s, s1) => s + " " + s1);
            }
            catch
            {

            }
            SearchResult users;
            try
            {
                // A failed search clears the busy flag and ends without a message.
                users = await InstaApi.SearchUsers(query);
            }
            catch
            {
                IsBusy = false;
                return;
            }

            if (users?.users == null || !users.users.Any())
            {
                IsBusy = false;
                return;
            }
            // The double reverse puts the hashtag option first. Users ["a", "b"] and query "red
            // summer" give ["#red_summer", "a", "b"].
            var li = users.users.Select(a => a.username).ToList();
            li.Reverse();
            li.Add("#" + query.Replace(" ", "_"));
            li.Reverse();
            var selectedUser = await DialogService.GetInstance().ActionSheetAsync("", "Cancel", "", null, li.ToArray());
            IsBusy = false;
            if (selectedUser.Equals("Cancel")) return;
            if (selectedUser.StartsWith("#"))
            {
                // Every '#' is removed, leaving the tag, with underscores, as the hashtag page
                // argument.
                await NavigationService.NavigateToAsync<InstagramHashTagPageVm>(selectedUser.Replace("#", ""));
                return;
            }
            // The user's pk is looked up by exact username and passed along with it.
            await NavigationService.NavigateToAsync<InstagramUserPageVm>(selectedUser,users.users.Single(a => a.username == selectedUser).pk);
        }
    }
}
