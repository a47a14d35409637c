/*
 * Lays out one templated child per item. When ItemsSource or ItemTemplate is replaced, or an
 * observable source reports any change, all children are dropped and rebuilt from the template,
 * each with its item as binding context. Nothing is shown until both properties are set.
 */
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace TelraRo.Views.Controls
{
    /// <summary>
    /// A FlexLayout that makes one child per item of ItemsSource from ItemTemplate.
    /// </summary>
    public class RepeaterView : FlexLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
            typeof(IEnumerable), typeof(RepeaterView), null,
            propertyChanged: (b, o, n) => ((RepeaterView)b).OnItemsSourceChanged(o as IEnumerable, n as IEnumerable));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate),
            typeof(DataTemplate), typeof(RepeaterView), null,
            propertyChanged: (b, o, n) => ((RepeaterView)b).Populate());

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            // Detaching from the old source stops a collection that was swapped out from still
            // triggering rebuilds here.
            if (oldSource is INotifyCollectionChanged oldCollection)
            {
                oldCollection.CollectionChanged -= OnCollectionChanged;
            }
            if (newSource is INotifyCollectionChanged newCollection)
            {
                newCollection.CollectionChanged += OnCollectionChanged;
            }
            Populate();
        }

        /// <summary>
        /// The change's kind and index are not read, so adding one item to 50 rebuilds all 51
        /// views.
        /// </summary>
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Populate();
        }

        void Populate()
        {
            Children.Clear();
            // Children are cleared before this check, so unsetting either property empties the
            // view.
            if (ItemsSource == null || ItemTemplate == null) return;
            foreach (var item in ItemsSource)
            {
                // The cast throws if the template's root is not a View, for example a ViewCell.
                var view = (View)ItemTemplate.CreateContent();
                view.BindingContext = item;
                Children.Add(view);
            }
        }
    }
}
