/*
 * Turns a bound URI string into a BitmapImage that is fully decoded during EndInit, so the file is
 * not held open after loading. A null or empty value gives null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace LOCKet.Controls
{
    public class UriToCachedImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
             System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;
            else if (!string.IsNullOrEmpty(value.ToString()))
            {
                BitmapImage image = new BitmapImage();

                image.BeginInit();
                image.UriSource = new Uri(value.ToString());
                // OnLoad reads the whole image now, and IgnoreImageCache skips any cached copy, so
                // a changed file at the same URI is reloaded.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                image.EndInit();
                return image;
            }
            else
                return null;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("Two way conversion is not supported.");
        }
    }
}
