/*
 * Subtracts the bound date from the current time and names the span in its largest whole unit,
 * rounded down, counting a month as 30 days and a year as 365.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Beltetro.Common.Converters
{
    /// <summary>
    /// Shows a date as how long ago it was, e.g. "5 minutes ago" or "3 days ago".
    /// </summary>
    public class AgoLabelConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan ago;
            if (value is DateTimeOffset offsetDate)
                ago = DateTimeOffset.Now - offsetDate;
            else if (value is DateTime date)
                ago = date.Kind == DateTimeKind.Utc ? DateTime.UtcNow - date : DateTime.Now - date;
            else
                return string.Empty;

            // A future date gives a negative span, so it also shows as "just now".
            if (ago.TotalMinutes < 1)
                return "just now";
            if (ago.TotalHours < 1)
                return Plural((int)ago.TotalMinutes, "minute");
            if (ago.TotalDays < 1)
                return Plural((int)ago.TotalHours, "hour");
            if (ago.TotalDays < 30)
                return Plural((int)ago.TotalDays, "day");
            // E.g. 45 days gives 45 / 30 = 1, "1 month ago"; 364 days gives "12 months ago".
            if (ago.TotalDays < 365)
                return Plural((int)(ago.TotalDays / 30), "month");
            return Plural((int)(ago.TotalDays / 365), "year");
        }

        private static string Plural(int count, string unit)
        {
            return count == 1 ? $"1 {unit} ago" : $"{count} {unit}s ago";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
