/*
 * Offers a fixed list of gadgets, each of which pairs display text and an icon with the view model
 * type to open. Selecting an item makes the view model navigate to that item's type.
 */
using System;
using System.Collections.ObjectModel;
using UniMvvm.ViewModels.Base;

namespace TelraRo.ViewModels
{
    public class GadgetsListPageVm : ViewModelBase
    {
        private ListItem _item = null;
        public class ListItem
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public string Icon { get; set; }
            /// <summary>
            /// The view model type that GotoPage passes to NavigateToAsync when this item is
            /// chosen.
            /// </summary>
            public Type Vm { get; set; }
        }
        public GadgetsListPageVm()
        {
            Items = new ObservableCollection<ListItem>();
            Items.Add(new ListItem()
            {
                Name = "Hashtagifier",
                Vm = typeof(GadgetHashtagifierPageVm),
                Description = "Hashtag generator",
                Icon = "https://img.icons8.com/ios/50/000000/hashtag-activity-grid-2.png",
            });
            RaisePropertyChanged(() => Items);
            
        }

        public ObservableCollection<ListItem> Items { get; set; }

        public ListItem SelectedItem
        {
            get
            {
                return _item;
            }
            set
            {
                // The value is used for navigation but never stored in _item, so SelectedItem
                // keeps reading back null and tapping the same item again navigates again.
                GotoPage(value);
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        async void GotoPage(ListItem value)
        {
            // A null selection does nothing.
            if (value == null)
                return;
            await NavigationService.NavigateToAsync(value.Vm);
        }
    }
}
