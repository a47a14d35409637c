/*
 * Code-behind for a page that lists feed items and asks for more once the user scrolls to the end.
 * The constructor chooses a busy indicator per platform, bound to the view model's IsBusy. It also
 * hooks ItemDisappearing: when the item leaving view has the same Pk as the last feed item, it
 * sends a "LoadMore" message through MessagingCenter. The binding context can be either
 * InstagramUserPageVm or InstagramHashTagPageVm.
 */
using System;
using Instagram.Api.Private.Client;
using Instagram.Api.Private.Client.TimeLine;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelraRo.ViewModels;


namespace TelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstagramUserPage : ContentPage
    {
        public InstagramUserPage()
        {
            InitializeComponent();

            // On Android, the list's own pull-to-refresh spinner shows the busy state, so the
            // separate activity indicator is hidden and stopped.
            if (Device.RuntimePlatform == "Android")
            {

                activityIndicator.IsRunning = false;
                activityIndicator.IsVisible = false;
                listview.IsPullToRefreshEnabled = true;
                listview.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);

            }
            else
            {
                // On other platforms, the activity indicator follows IsBusy and pull-to-refresh is
                // turned off.
                activityIndicator.SetBinding(IsVisibleProperty, "IsBusy", BindingMode.OneWay);
                activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy", BindingMode.OneWay);
                listview.IsPullToRefreshEnabled = false;
                listview.IsRefreshing = false;

            }

            listview.ItemDisappearing += (o, e) =>
            {
                // The Count > 0 check keeps feedItems.Count - 1 from indexing -1 on an empty feed.
                if (BindingContext is InstagramUserPageVm && (BindingContext as InstagramUserPageVm)?.FeedItems?.Count > 0)
                {
                    var profileVM = BindingContext as InstagramUserPageVm;

                    var feedItems = profileVM?.FeedItems;
                    if (feedItems != null)
                    {
                        var lastviewed = (e.Item as MediaOrAd)?.Pk;

                        var listLast = feedItems[feedItems.Count - 1].Pk;
                        if (lastviewed == listLast)
                        {
                            // The page fetches nothing itself; whatever subscribes to "LoadMore"
                            // with this page as sender does the loading.
                            MessagingCenter.Send(this, "LoadMore");
                        }

                    }
                }

                // This second check mirrors the first for the hashtag view model; a binding
                // context of any other type sends nothing.
                if (BindingContext is InstagramHashTagPageVm && (BindingContext as InstagramHashTagPageVm)?.FeedItems?.Count > 0)
                {
                    var hashtagsVM = BindingContext as InstagramHashTagPageVm;

                    var feedItems = hashtagsVM?.FeedItems;
                    if (feedItems != null)
                    {
                        var lastviewed = (e.Item as MediaOrAd)?.Pk;

                        var listLast = feedItems[feedItems.Count - 1].Pk;
                        if (lastviewed == listLast)
                        {
                            MessagingCenter.Send(this, "LoadMore");
                        }

                    }
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Asks for a generation-0 collection before the base handler runs.
            GC.Collect(0);
            base.OnDisappearing();
        }
        private async void Button_OnClicked(object sender, EventArgs e)
        {
            // The clicked button's Text is opened in the browser as the address.
            await Browser.OpenAsync((sender as Xamarin.Forms.Button).Text);
        }
    }
}
