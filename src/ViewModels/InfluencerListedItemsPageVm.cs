/*
 * Lists the posts the backend has linked to the user's first store, one page at a time, and
 * deletes them after confirmation. The constructor loads page 1, and LoadMore asks for the next
 * page. A successful delete clears the list and reloads it from page 1, so the list matches the
 * backend's state.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using TelraRo.Models.Backend;
using TelraRo.Services.Interfaces;
using TelraRo.ViewModels.Base;
using UniMvvm.ViewModels.Base;
using UniMvvm.Views;
using Xamarin.Forms;

namespace TelraRo.ViewModels
{
    public class InfluencerListedItemsPageVm : ViewModelBase
    {

        private IBackend backend;
        public ObservableRangeCollection<BloggerPost> Items { get; set; }

        private ICommand _deleteItem = null;
        private ICommand _loadMore = null;

        public ICommand DeleteItem => _deleteItem ?? (_deleteItem = new Command(DeletePost));
        public ICommand LoadMore => _loadMore ?? (_loadMore = new Command(LoadMoreItems));

        public InfluencerListedItemsPageVm(IBackend backend)
        {
            this.backend = backend;
            Items = new ObservableRangeCollection<BloggerPost>();
            Init();
        }

        void Init()
        {
            LoadMoreItems();
        }

        async void DeletePost(object obj)
        {
            bool response = await DialogService.GetInstance().ConfirmAsync("DELETE POST?", Settings.BrandName(), "yes", "no");
            if (response)
            {
                try
                {
                    var res = await backend.DeleteInfluencerPost(new DeleteModel()
                    {
                        Id = (obj as BloggerPost).Id
                    });
                    if (res.HasError)
                    {
                        await DialogService.ShowAlertAsync(res.Errors.First(),Settings.BrandName(), "ok");
                        return;
                    }
                    await DialogService.ShowAlertAsync("your post is deleted successfully!", Settings.BrandName(), "ok");
                    Items.Clear();
                    // Resetting the counter to 0 makes Init load page 1 again, because
                    // LoadMoreItems increments it before the request.
                    page = 0;
                    Init();
                }
                catch (Exception e)
                {
                    await DialogService.ShowAlertAsync("something went wrong", Settings.BrandName(), "ok");
                }
            }
        }

        int page = 0;

        async void LoadMoreItems()
        {
            IsBusy = true;

            try
            {
                // The counter is incremented before the request, so the first load asks for page
                // 1.
                page++;
                var res = await LoadFeed();
                Items.AddRange(res, NotifyCollectionChangedAction.Add);
                RaisePropertyChanged(() => Items);
            }
            catch
            {
                // Rolls the counter back after a failure, so the next LoadMore asks for the same
                // page again.
                page--;
            }
            IsBusy = false;
        }

        public async System.Threading.Tasks.Task<List<BloggerPost>> LoadFeed()
        {
            IsBusy = true;

            var res = (await backend.GetInfluencerItems((await Settings.GetAuth()).FirstStore, page));

            IsBusy = false;
            return res.Data.Result;

        }
    }
}
