/*
 * Maps a category name from a binding to an image file in the app's resources. ConvertBack throws,
 * so the binding works one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace TelraRo.FormsTools.Converters
{
    /// <summary>
    /// Find It category name to its logo image, e.g. "Fashion" -> category_fashion.png.
    /// </summary>
    public class UrlCategoryToCategoryLogoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var category = (value as string)?.Trim();
            if (string.IsNullOrEmpty(category)) return null;
            // The name is lowercased and its spaces become underscores, so " Home Decor " gives
            // category_home_decor.png. Null, non-string or blank input gives null.
            return ImageSource.FromFile("category_" + category.ToLowerInvariant().Replace(' ', '_') + ".png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
