// Stand-in for Syncfusion's SfListView: a Xamarin.Forms ListView (so rows render as list rows) with
// the settings the XAML sets. Its item templates may yield a plain View, as SfListView allows; such
// content is wrapped in a ViewCell so the ListView machinery gets cells.
using System.Collections.Generic;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode
    {
        None,
        Height,
        DynamicHeight
    }

    public enum SelectionMode
    {
        None,
        Single,
        SingleDeselect,
        Multiple
    }

    public class SfListView : Xamarin.Forms.ListView
    {
        // Not RetainElement: that strategy refuses to swap a template selector once set.
        public SfListView() : base(ListViewCachingStrategy.RecycleElement)
        {
        }

        public static readonly BindableProperty AutoFitModeProperty =
            BindableProperty.Create(nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None,
                propertyChanged: (b, o, n) => ((SfListView)b).HasUnevenRows = (AutoFitMode)n != AutoFitMode.None);

        /// <summary>
        /// This hides the base ListView's SelectionMode, so setting it leaves the rows selectable
        /// as before, even with None, unlike SfListView.
        /// </summary>
        public static new readonly BindableProperty SelectionModeProperty =
            BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfListView), SelectionMode.Single);

        /// <summary>
        /// Orientation and ItemSize are only stored, so rows stay vertical at their own height,
        /// unlike SfListView, which lays items out along Orientation and sizes them by ItemSize.
        /// </summary>
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(ItemsLayoutOrientation), typeof(SfListView), ItemsLayoutOrientation.Vertical);

        public static readonly BindableProperty ItemSizeProperty =
            BindableProperty.Create(nameof(ItemSize), typeof(double), typeof(SfListView), -1d);

        public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }
        public new SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public ItemsLayoutOrientation Orientation { get => (ItemsLayoutOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            var template = ItemTemplate;
            if (propertyName == ItemTemplateProperty.PropertyName && template != null
                && !(template is CellTemplate) && !(template is CellTemplateSelector))
            {
                ItemTemplate = template is DataTemplateSelector selector
                    ? new CellTemplateSelector(selector)
                    : new CellTemplate(template);
            }
        }

        static object ToCell(object content) => content is View view ? new ViewCell { View = view } : content;

        sealed class CellTemplate : DataTemplate
        {
            public CellTemplate(DataTemplate inner) : base(() => ToCell(inner.CreateContent())) { }
        }

        sealed class CellTemplateSelector : DataTemplateSelector
        {
            readonly DataTemplateSelector _inner;
            readonly Dictionary<DataTemplate, DataTemplate> _wrapped = new Dictionary<DataTemplate, DataTemplate>();

            public CellTemplateSelector(DataTemplateSelector inner) => _inner = inner;

            protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            {
                var template = _inner.SelectTemplate(item, container);
                if (template == null)
                    return null;
                if (!_wrapped.TryGetValue(template, out var cell))
                    _wrapped[template] = cell = new CellTemplate(template);
                return cell;
            }
        }
    }
}
