// Stand-in for the Syncfusion check box and its toggle button base (Syncfusion.XForms.Buttons): written
// from their callers (Pages/ObririoEditPage.xaml.cs, Pages/DataListView.xaml.cs, Pages/DataPagerView.xaml.cs,
// ViewModels/SfGridViewModel.cs). A Xamarin.Forms Button whose click cycles the checked state; the check
// box shows the state as its text: "[x]", "[ ]", "[-]" (indeterminate).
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

        /// <summary>Recorded only: the state mark is the whole text.</summary>
        public TextAlignment HorizontalTextAlignment { get; set; }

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
        public SfCheckBox()
        {
            ShowState();
        }

        protected override void OnIsCheckedChanged()
        {
            base.OnIsCheckedChanged();
            ShowState();
        }

        private void ShowState()
        {
            Text = IsChecked == true ? "[x]" : IsChecked == false ? "[ ]" : "[-]";
        }
    }
}
