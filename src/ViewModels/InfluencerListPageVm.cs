/*
 * Pages through the signed-in user's own Instagram posts and lets the user link a URL to one of
 * them through the backend. The constructor starts loading the first page, and LoadMore fetches
 * further pages using the cursor saved in nextMaxId. ListItem prompts for a URL, builds a request
 * from the chosen post, the entered URL and the first store in the saved auth, and reports success
 * or the first backend error in an alert.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Datacollector.Insta;
using Instagram.Api.Private.Client.Posts;
using Instagram.Api.Private.Client.TimeLine;
using TelraRo.Models.Backend;
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels.Base;
using UniMvvm.ViewModels.Base;
using UniMvvm.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelraRo.ViewModels
{
    public class InfluencerListPageVm : Pinn2ViewModel
    {
        private IEngine instagramApi;
        private IBackend backend;
        public ObservableRangeCollection<MediaOrAd> FeedItems { get; set; }

        private ICommand _listItem = null;
        private ICommand _loadMore = null;
        private ICommand _findUrl = null;

        public ICommand ListItem => _listItem ?? (_listItem = new Command(AddItemToStore));
        public ICommand LoadMore => _loadMore ?? (_loadMore = new Command(() =>
        {
            // The last page has no cursor; an empty one would ask for the first page again.
            if (!string.IsNullOrEmpty(nextMaxId))
                LoadMoreItems();
        }));

        public ICommand FindUrl => _findUrl ?? (_findUrl = new Command(async (o) =>
        {
            await NavigationService.NavigateToAsync<WebGoogleLookupPageVm>();
        }));

        public InfluencerListPageVm(IBackend backend, IEngine engine)
        {
            instagramApi = engine;
            this.backend = backend;
            FeedItems = new ObservableRangeCollection<MediaOrAd>();
            Init();
        }

        private async void AddItemToStore(object obj)
        {
            // With Acr.UserDialogs, the third and fourth arguments are the OK and cancel labels,
            // so here OK is labelled "X" and cancel is labelled "Submit".
            var response = await DialogService.GetInstance().PromptAsync("", "Add the URL which gets linked to this post", "X", "Submit", "  eg: http://google.com  ", Acr.UserDialogs.InputType.Url);
            // Ok is true when "X" is pressed, so only the "Submit" button continues to the
            // request.
            if (response.Ok)
            {
                return;
            }

            var post = obj as MediaOrAd;

            // The loading indicator is shown only on Android, while HideLoading below runs on
            // every platform.
            if(Device.RuntimePlatform == Device.Android)
                DialogService.GetInstance().ShowLoading();

            IsBusy = true;
            try
            {
                string url = response.Text ?? response.Value;
                if (!url.StartsWith("http"))
                    url = "http://" + url;
                var listedRes = await backend.ListInfluencerItem(new BloggerPostRequest()
                {
                    ImageUrl = post.DefaultImage.Url.ToString(),
                    Caption = post.Caption?.Text,
                    Images = new List<string>() { post.DefaultImage.Url.ToString() },
                    Urls = new List<string>() { url },
                    StoreName = (await Settings.GetAuth()).FirstStore,
                    SocialMediaUrl = "https://www.instagram.com/p/" + post.Code + "/",
                    SocialMediaInt = 0,
                    MediaId = post.Id
                });
                // A response counts as failed if it has errors or if its Data is false, and the
                // first error is shown.
                if (listedRes.HasError || !listedRes.Data)
                {
                    await DialogService.ShowAlertAsync(listedRes.Errors.FirstOrDefault(), Settings.BrandName(), "ok");
                }
                else
                {
                    await DialogService.ShowAlertAsync("Your post has been linked successfully!", Settings.BrandName(), "ok");
                }

            }catch(System.Exception e)
            {
                await DialogService.ShowAlertAsync("something went wrong", Settings.BrandName(), "ok");
            }

            IsBusy = false;
            DialogService.GetInstance().HideLoading();
        }

        void Init()
        {
            LoadMoreItems();
        }

        async void LoadMoreItems()
        {
            IsBusy = true;

            try
            {

                // Failures in fetching the page are swallowed by the empty catch, so the list just
                // stays as it is.
                var res = (await LoadFeed()).ToList();

                FeedItems.AddRange(res, NotifyCollectionChangedAction.Add);
                RaisePropertyChanged(() => FeedItems);
            }
            catch
            {
            }

            IsBusy = false;

        }

        /// <summary>
        /// Starts empty so that the first request gets the newest posts. After that it holds the
        /// cursor from the last response.
        /// </summary>
        string nextMaxId = "";

        public async Task<IEnumerable<MediaOrAd>> LoadFeed()
        {
            IsBusy = true;

            UserPostsModel res = null;
            

            // The engine's own user ID is converted to a long to request that user's posts after
            // the cursor.
            res = await instagramApi.GetUserImages(System.Convert.ToInt64(instagramApi.GetMyUserId()),nextMaxId);
            // The cursor is replaced with each response's value, and LoadMore uses it to decide
            // whether to fetch again.
            nextMaxId = res.NextMaxId;
            IsBusy = false;
            return res.Items.Select(a => a);
        }
    }
}
