using System;
using System.Collections.Generic;
using System.Linq;
using UniMvvm.ViewModels.Base;
using Xamarin.Forms;

namespace UniMvvm.Views
{
    /// <summary>
    /// Creates the page mapped to a view model and binds view models to a page and to the mapped
    /// children of a TabbedPage or CarouselPage.
    /// </summary>
    public static class ViewFactory
    {
        public static Page CreatePage(Type viewModelType)
        {
            var mapping = UniMvvmEngine.Mappings.FirstOrDefault(a => a.ViewModelType == viewModelType)
                          ?? throw new InvalidOperationException("No page is mapped to " + viewModelType.Name);
            return (Page) Activator.CreateInstance(mapping.PageType);
        }

        public static Type ViewModelTypeOf(Page page) =>
            UniMvvmEngine.Mappings.FirstOrDefault(a => a.PageType == page.GetType())?.ViewModelType;

        /// <summary>
        /// Returns the bound view models, the page's own first; without viewModelType the page's
        /// first mapped view model is used.
        /// </summary>
        public static List<ViewModelBase> Bind(Page page, Type viewModelType = null)
        {
            var bound = new List<ViewModelBase>();
            BindOne(page, viewModelType ?? ViewModelTypeOf(page), bound);
            IEnumerable<Page> children = page is TabbedPage tabbed ? tabbed.Children
                : page is CarouselPage carousel ? carousel.Children : Enumerable.Empty<Page>();
            foreach (var child in children.ToList())
            {
                var target = child is NavigationPage navigation ? navigation.RootPage : child;
                BindOne(target, ViewModelTypeOf(target), bound);
            }

            return bound;
        }

        static void BindOne(Page page, Type viewModelType, List<ViewModelBase> bound)
        {
            if (page == null || viewModelType == null)
            {
                return;
            }

            var viewModel = UniMvvmEngine.Resolve(viewModelType);
            page.BindingContext = viewModel;
            if (viewModel is ViewModelBase model)
            {
                bound.Add(model);
            }
        }
    }
}
