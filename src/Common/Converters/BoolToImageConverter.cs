using System;
using System.Globalization;
using Xamarin.Forms;

namespace Beltetro.Common.Converters
{
    /// <summary>
    /// Picks one of two images by a bool. The parameter names them as "trueImage;falseImage".
    /// </summary>
    public class BoolToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var names = (parameter as string)?.Split(';');
            if (names == null || names.Length < 2)
                return null;

            return ImageSource.FromFile(value is bool b && b ? names[0] : names[1]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
