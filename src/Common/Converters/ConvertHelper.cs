/*
 * Hands out a one-way converter that keeps a field's data type and formats each value by it,
 * falling back to culture-aware text for any other type.
 */
using System;
using System.Globalization;
using OBRIRIO.TCP.Shared.Enums;
using Xamarin.Forms;

namespace Beltetro.Common.Converters
{
    public static class ConvertHelper
    {
        /// <summary>
        /// A converter that shows a field value as text in the form of its data type: dates with
        /// date and time, numbers in the current culture, binary data as a mark.
        /// </summary>
        public static IValueConverter GetToStringConverter(enDataType? dataType)
        {
            return new ToStringConverter(dataType);
        }

        private class ToStringConverter : IValueConverter
        {
            private readonly enDataType? dataType;

            public ToStringConverter(enDataType? dataType)
            {
                this.dataType = dataType;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null)
                    return string.Empty;

                // Only DateTime and ByteArray get their own form; every other type, and a null
                // data type, goes to the general formatting below.
                switch (dataType)
                {
                    case enDataType.DateTime:
                        if (value is DateTime date)
                            return date.ToString("g", culture);
                        // Text that parses as a date in the binding culture is shown in the same
                        // form; text that does not parse falls through and is shown as it is.
                        if (value is string dateText && DateTime.TryParse(dateText, culture, DateTimeStyles.None, out var parsed))
                            return parsed.ToString("g", culture);
                        break;
                    case enDataType.ByteArray:
                        return value is byte[] bytes ? $"({bytes.Length} bytes)" : "(binary data)";
                }

                // Numbers and dates are IFormattable and so follow the binding culture, e.g.
                // 1234.5 shows as "1234,5" where the decimal separator is a comma.
                return value is IFormattable formattable ? formattable.ToString(null, culture) : value.ToString();
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
