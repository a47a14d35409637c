/*
 * Lists the user's liked items from the local database as search-result objects, so they can be
 * shown like search results, and lets the user delete one. Init runs from the constructor and
 * again after every delete. Each time, it replaces Items with a fresh collection and reloads
 * everything.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using TelraRo.Models;
using TelraRo.Models.Backend;
using TelraRo.ViewModels.Base;
using Xamarin.Forms;

namespace TelraRo.ViewModels
{
    public class LikedItemsPageVm : ScreenShoppingViewModel
    {
        public LikedItemsPageVm()
        {
            Init();
        }

        private bool _isEmpty = false;
        public bool IsEmpty
        {
            get => _isEmpty;
            set
            {
                _isEmpty = value;
                RaisePropertyChanged(() => IsEmpty);
            }
        }
        public ObservableRangeCollection<ImageSearchResponseResult> Items { get; set; } =
            new ObservableRangeCollection<ImageSearchResponseResult>();  

        /// <summary>
        /// IsEmpty starts true and is cleared only when the database returns at least one item.
        /// Items is replaced before the await, so the RaisePropertyChanged at the end is what tells
        /// the view about the new collection.
        /// </summary>
        public async void Init()
        {
            Items = new ObservableRangeCollection<ImageSearchResponseResult>();

            IsBusy = true;
            IsEmpty = true;
            var liked = await App.Database.GetLikedItems();
            if (liked != null && liked.Any())
            {
            // Only the metadata fields stored for a liked item are copied; the other result fields
            // keep their defaults.
            Items.AddRange(liked.Select(a => new ImageSearchResponseResult()
                {
                    Metadata = new Metadata()
                    {
                        DestUrl = a.DestUrl,
                        OriginUrl = a.OriginUrl,
                        SavedUrl = a.SavedUrl,
                        Title = a.Title,
                        Price = a.Price,
                        Desc = a.Desc
                    }
                }),
                NotifyCollectionChangedAction.Add);
                IsEmpty = false;
            }
            RaisePropertyChanged(()=>Items);
            IsBusy = false;

        }

        private ICommand _delete { get; set; }

        public ICommand Delete => _delete ?? (_delete = new Command(DeleteItem));

        /// <summary>
        /// The command parameter is expected to be an ImageSearchResponseResult. After the delete,
        /// the whole list is reloaded rather than removing that one entry.
        /// </summary>
        private async void DeleteItem(object o)
        {
            await App.Database.DeleteLikedItemAsync(o as ImageSearchResponseResult);
            Init();
        }
    }
}
