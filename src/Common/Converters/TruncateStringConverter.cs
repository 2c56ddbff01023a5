using System;
using System.Globalization;
using Xamarin.Forms;

namespace Beltetro.Common.Converters
{
    /// <summary>
    /// Cuts a text to the length given as the parameter (50 without one) and marks the cut with
    /// "...".
    /// </summary>
    public class TruncateStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            if (text == null)
                return null;

            var maxLength = 50;
            if (parameter != null)
                maxLength = System.Convert.ToInt32(parameter, CultureInfo.InvariantCulture);

            return text.Length <= maxLength ? text : text.Substring(0, maxLength) + "...";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
