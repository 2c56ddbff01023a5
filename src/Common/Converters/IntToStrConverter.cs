using System;
using System.Globalization;
using Xamarin.Forms;

namespace Beltetro.Common.Converters
{
    /// <summary>
    /// Shows a number as text; text that is not a whole number leaves the source unchanged.
    /// </summary>
    public class IntToStrConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (int.TryParse(value as string, NumberStyles.Integer, culture, out var result))
                return result;
            return Binding.DoNothing;
        }
    }
}
