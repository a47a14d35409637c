/*
 * Picks how an entry in a similar-images list is displayed. A result of type
 * ImageSearchResponseResult whose metadata holds inner items gets the multi-item template, and one
 * whose inner items are null or empty gets the simple template. Both templates are built once in
 * the constructor and reused for every item.
 */
using System.Linq;
using TelraRo.Models.Backend;
using Xamarin.Forms;

namespace TelraRo.Views.Shopping.Templates
{
    public class SimilarImagesDataTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate _simpleDataTemplate;
        readonly DataTemplate _multiItemDataTemplate;
        public SimilarImagesDataTemplateSelector()
        {
            _simpleDataTemplate = new DataTemplate(typeof(Views.Shopping.Templates.SimilarItemsSimpleDataTemplate));
            _multiItemDataTemplate = new DataTemplate(typeof(Views.Shopping.Templates.SimilarItemsMultiItemDataTemplate));
        }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is ImageSearchResponseResult imgSearch)
            {
                if (imgSearch.Metadata.InnerItems == null
                    || !imgSearch.Metadata.InnerItems.Any())
                    return _simpleDataTemplate;
                return _multiItemDataTemplate;
            }

            // Items of any other type get null instead of a template.
            return null;
        }
    }
}
