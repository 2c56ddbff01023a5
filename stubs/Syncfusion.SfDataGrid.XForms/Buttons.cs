// Stand-in for the Syncfusion check box and its toggle button base (Syncfusion.XForms.Buttons): written
// from their callers (Pages/ObririoEditPage.xaml.cs, Pages/DataListView.xaml.cs, Pages/DataPagerView.xaml.cs,
// ViewModels/SfGridViewModel.cs). A Xamarin.Forms Button whose click cycles the checked state; the check
// box shows the state in its text: "[x] Caption", "[ ] Caption", "[-] Caption" (indeterminate).
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class ToggleButton : Button
    {
        /// <summary>Checked state: true, false, or null (indeterminate, only reached by a click when IsThreeState).</summary>
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(ToggleButton), false,
                coerceValue: (bindable, value) => ToNullableBool(value),
                propertyChanged: (bindable, oldValue, newValue) => ((ToggleButton)bindable).OnIsCheckedChanged());

        public static readonly BindableProperty HorizontalTextAlignmentProperty =
            BindableProperty.Create(nameof(HorizontalTextAlignment), typeof(TextAlignment), typeof(ToggleButton), TextAlignment.Center);

        public ToggleButton()
        {
            Clicked += (sender, e) => Toggle();
        }

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        /// <summary>Whether a click can lead to the indeterminate (null) state.</summary>
        public bool IsThreeState { get; set; }

        public TextAlignment HorizontalTextAlignment
        {
            get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty);
            set => SetValue(HorizontalTextAlignmentProperty, value);
        }

        protected virtual void OnIsCheckedChanged()
        {
        }

        /// <summary>unchecked -> checked -> (IsThreeState) indeterminate -> unchecked.</summary>
        private void Toggle()
        {
            if (!IsEnabled)
            {
                return;
            }
            if (IsChecked == false)
                IsChecked = true;
            else if (IsChecked == true && IsThreeState)
                IsChecked = null;
            else
                IsChecked = false;
        }

        /// <summary>Bound values may come as text or numbers (e.g. record values); they are read as a nullable bool.</summary>
        private static object ToNullableBool(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case bool flag:
                    return flag;
                case string text:
                    return bool.TryParse(text, out var parsed) ? parsed : (bool?)null;
                case IConvertible convertible:
                    try
                    {
                        return convertible.ToDecimal(System.Globalization.CultureInfo.InvariantCulture) != 0;
                    }
                    catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                    {
                        return null;
                    }
                default:
                    return null;
            }
        }
    }

    public class SfCheckBox : ToggleButton
    {
        private string _caption = string.Empty;

        public SfCheckBox()
        {
            ShowState();
        }

        protected override void OnIsCheckedChanged()
        {
            base.OnIsCheckedChanged();
            ShowState();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Text set from outside is the caption; the shown text is the state mark and the caption.
            // (A Text set while Text changes is applied afterwards, so the shown text is recognised by value.)
            if (propertyName == TextProperty.PropertyName && Text != StateText())
            {
                _caption = Text ?? string.Empty;
                ShowState();
            }
        }

        private void ShowState()
        {
            Text = StateText();
        }

        private string StateText()
        {
            var mark = IsChecked == true ? "[x]" : IsChecked == false ? "[ ]" : "[-]";
            return _caption.Length == 0 ? mark : mark + " " + _caption;
        }
    }
}
