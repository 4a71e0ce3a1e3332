/*
 * Provides WPF binding converters: one that returns a fixed image path, one that maps a boolean to
 * visibility, and one that negates a boolean. The last two convert one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace LOCKet
{
    /// <summary>
    /// Ignores its input and always returns the same relative image path. ConvertBack gives null.
    /// </summary>
    public class LocketConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return @".\authorized.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// False maps to Hidden rather than Collapsed, so the element keeps its layout space. It throws
    /// if the target is not Visibility, and the cast throws on a null or non-boolean value.
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {   
            if (targetType != typeof(Visibility))
                throw new InvalidOperationException("The target must be a boolean");

            Visibility result = Visibility.Hidden;
            if ((bool)value == true)
            {
                result = Visibility.Visible;
            }
            return result; 
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Needs a boolean target type and a boolean value.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");

            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
