// Stand-in helper of the Syncfusion data grid (Syncfusion.SfDataGrid.XForms): turns the raw values the
// grid reads (numbers, dates, also as JSON text) into the text of numeric, date and switch cells.
using System;
using System.Globalization;

namespace Syncfusion.SfDataGrid.XForms
{
    /// <summary>
    /// Turns raw cell values into display text. Number formats numbers, and text that parses as an
    /// invariant-culture number, with the "N" format in the current culture, keeping the digit
    /// count within 0 to 15; for example, Number("1234.5", 2) under en-US gives "1,234.50". Date
    /// formats DateTime, DateTimeOffset and round-trip-parsed text. Boolean reads bools,
    /// "true"/"false" or "1" text, and nonzero numbers. Any other value falls back to ToString in
    /// Number and Date, and to false in Boolean.
    /// </summary>
    internal static class CellFormat
    {
        public static string Number(object value, int decimalDigits)
        {
            if (value == null)
            {
                return string.Empty;
            }
            var digits = Math.Max(0, Math.Min(decimalDigits, 15));
            switch (value)
            {
                case string text:
                    if (decimal.TryParse(text, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out var parsed))
                        return parsed.ToString("N" + digits, CultureInfo.CurrentCulture);
                    return text;
                case double d:
                    return d.ToString("N" + digits, CultureInfo.CurrentCulture);
                case float f:
                    return f.ToString("N" + digits, CultureInfo.CurrentCulture);
                case IConvertible convertible when !(value is bool) && !(value is DateTime):
                    try
                    {
                        return convertible.ToDecimal(CultureInfo.InvariantCulture).ToString("N" + digits, CultureInfo.CurrentCulture);
                    }
                    catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                    {
                        return value.ToString();
                    }
                default:
                    return value.ToString();
            }
        }

        public static string Date(object value, string format)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case DateTime date:
                    return date.ToString(format, CultureInfo.CurrentCulture);
                case DateTimeOffset offset:
                    return offset.ToString(format, CultureInfo.CurrentCulture);
                case string text when DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed):
                    return parsed.ToString(format, CultureInfo.CurrentCulture);
                default:
                    return value.ToString();
            }
        }

        public static bool Boolean(object value)
        {
            switch (value)
            {
                case null:
                    return false;
                case bool flag:
                    return flag;
                case string text:
                    return bool.TryParse(text, out var parsed) ? parsed : text == "1";
                case IConvertible convertible:
                    try
                    {
                        return convertible.ToDecimal(CultureInfo.InvariantCulture) != 0;
                    }
                    catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                    {
                        return false;
                    }
                default:
                    return false;
            }
        }
    }
}
