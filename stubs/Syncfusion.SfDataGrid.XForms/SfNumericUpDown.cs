// Stand-in for the Syncfusion numeric up-down editor (Syncfusion.SfNumericUpDown.XForms): written from its
// caller (Pages/ObririoEditPage.xaml.cs). An Entry: text typed that parses as a number sets Value (a double
// or a decimal as ParsingMode says, rounded to MaximumDecimalDigits); setting Value shows it as text.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfNumericUpDown.XForms
{
    public enum ParsingMode
    {
        Double,
        Decimal
    }

    public class SfNumericUpDown : Entry
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(object), typeof(SfNumericUpDown), null, BindingMode.TwoWay,
                coerceValue: (bindable, value) => ((SfNumericUpDown)bindable).ToNumber(value),
                propertyChanged: (bindable, oldValue, newValue) => ((SfNumericUpDown)bindable).OnValueChanged());

        private bool _typing;
        private bool _showingValue;

        public SfNumericUpDown()
        {
            Keyboard = Keyboard.Numeric;
            TextChanged += OnTextChanged;
            // Once editing ends (return key or focus lost), the text shows the value that was taken from it.
            Completed += (sender, e) => ShowValue();
            Unfocused += (sender, e) => ShowValue();
            ShowValue();
        }

        /// <summary>The number: a double or decimal (ParsingMode); null only when AllowNull, else 0.</summary>
        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        // The page sets these before Value, so they apply to every value set or typed.

        /// <summary>Whether an empty editor gives a null Value (otherwise 0).</summary>
        public bool AllowNull { get; set; }

        public int MaximumDecimalDigits { get; set; } = 2;

        public ParsingMode ParsingMode { get; set; } = ParsingMode.Decimal;

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_showingValue)
            {
                return;
            }
            var text = e.NewTextValue?.Trim();
            if (string.IsNullOrEmpty(text) || TryParse(text, out _))
            {
                _typing = true;
                Value = text;
                _typing = false;
            }
        }

        private void OnValueChanged()
        {
            if (!_typing)
            {
                ShowValue();
            }
        }

        private void ShowValue()
        {
            var digits = ClampDigits();
            var format = digits == 0 ? "0" : "0." + new string('#', digits);
            string text;
            switch (Value)
            {
                case double d:
                    text = d.ToString(format, CultureInfo.CurrentCulture);
                    break;
                case decimal m:
                    text = m.ToString(format, CultureInfo.CurrentCulture);
                    break;
                default:
                    text = string.Empty;
                    break;
            }
            _showingValue = true;
            Text = text;
            _showingValue = false;
        }

        /// <summary>A value of any type (number, text) as this editor's number type.</summary>
        private object ToNumber(object value)
        {
            decimal number;
            switch (value)
            {
                case null:
                    return AllowNull ? null : ToMode(0m);
                case string text when text.Trim().Length == 0:
                    return AllowNull ? null : ToMode(0m);
                case string text:
                    if (!TryParse(text.Trim(), out number))
                        return AllowNull ? null : ToMode(0m);
                    break;
                case double d when ParsingMode == ParsingMode.Double || double.IsNaN(d) || double.IsInfinity(d) || Math.Abs(d) > 7.9e28:
                    return double.IsNaN(d) || double.IsInfinity(d) ? (AllowNull ? null : (object)0d) : Math.Round(d, Math.Min(ClampDigits(), 15));
                case IConvertible convertible:
                    try
                    {
                        number = convertible.ToDecimal(CultureInfo.InvariantCulture);
                    }
                    catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                    {
                        return AllowNull ? null : ToMode(0m);
                    }
                    break;
                default:
                    return AllowNull ? null : ToMode(0m);
            }
            return ToMode(Math.Round(number, ClampDigits()));
        }

        private object ToMode(decimal number)
        {
            return ParsingMode == ParsingMode.Double ? (object)(double)number : number;
        }

        private int ClampDigits()
        {
            return Math.Max(0, Math.Min(MaximumDecimalDigits, 15));
        }

        private static bool TryParse(string text, out decimal number)
        {
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out number)
                || decimal.TryParse(text, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out number);
        }
    }
}
