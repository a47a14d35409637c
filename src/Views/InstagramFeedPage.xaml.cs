/*
 * Sets up the Instagram feed list page and relays the list's scroll events as MessagingCenter
 * messages. On Android the list's own refresh indicator tracks the view model's IsBusy; on other
 * platforms a separate activity indicator does, and pull-to-refresh is off. The page assumes its
 * BindingContext is an InstagramFeedPageVm and reads FeedItems from it.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelraRo.ViewModels;
using Syncfusion.ListView.XForms;
using Instagram.Api.Private.Client.TimeLine;
using TelraRo.Services;
using TelraRo.Views.Shopping;
using System.Runtime.CompilerServices;
using ImageCircle.Forms.Plugin.Abstractions;
using Syncfusion.SfPullToRefresh.XForms;


namespace TelraRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstagramFeedPage : ContentPage
    {



        public InstagramFeedPage()
        {
            InitializeComponent();

            try
            {



                if (Device.RuntimePlatform == "Android")
                {

                    activityIndicator.IsVisible = false;
                    activityIndicator.IsRunning = false;



                    // OneWay means the spinner follows IsBusy, but the list's refreshing state is
                    // never written back to the view model.
                    listview.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);

                    listview.IsPullToRefreshEnabled = true;




                }
                else
                {




                    Content.Margin = new Thickness(0, 15, 0, 0);
                    activityIndicator.SetBinding(IsVisibleProperty, "IsBusy");
                    activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");



                    listview.IsRefreshing = false;
                    listview.IsPullToRefreshEnabled = false;


                }


                listview.ItemDisappearing += OnFeedItemDisappearing;




            }
            catch
            {

            }



            // Subscribing with this as the subscriber ties the handler to this page; a
            // "ScrollTopFeed" message from ScreenShoppingTabbedPage scrolls to the first feed
            // item.
            MessagingCenter.Subscribe<ScreenShoppingTabbedPage>(this, "ScrollTopFeed", (page) =>
            {

                try
                {
                    // With an empty feed FirstOrDefault yields null; any exception here is only
                    // logged.
                    listview.ScrollTo(((InstagramFeedPageVm)BindingContext).FeedItems.FirstOrDefault(), ScrollToPosition.Start, true);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }


            });










        }

        protected override void OnAppearing()
        {
            // Requests a generation-0 collection each time the page appears.
            GC.Collect(0);
            base.OnAppearing();

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        // This method is to trigger event when user scroll to the end of listview
        private void OnFeedItemDisappearing(object sender, ItemVisibilityEventArgs e)
        {
            if (((InstagramFeedPageVm)BindingContext)?.FeedItems?.Count > 0)
            {
                var feedItems = ((InstagramFeedPageVm)BindingContext).FeedItems;
                if (feedItems != null)
                {
                    // Matches by Pk, so with 20 items "LoadMore" is sent when the item leaving
                    // view has the same Pk as feedItems[19].
                    if (((MediaOrAd)e.Item)?.Pk ==
                    feedItems[feedItems.Count - 1].Pk)
                    {

                        MessagingCenter.Send(this, "LoadMore");
                    }
                }





            }


        }
    }

}
