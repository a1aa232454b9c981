using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuabeDex.Converters
{
    /// <summary>
    /// Turns true into false and false into true; App.xaml holds it under the key InverseBool.
    /// </summary>
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
