using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuabeDex.Converters
{
    /// <summary>
    /// Gives false for a null or empty text and true otherwise, so a view bound to it shows only
    /// when there is text; App.xaml holds it under the key EmptyToBool.
    /// </summary>
    public class EmptyToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
