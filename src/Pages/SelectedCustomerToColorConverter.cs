using System;
using System.Globalization;
using Xamarin.Forms;

namespace Beltetro.Pages
{
    /// <summary>
    /// Colours the texts of the active workspace (the one whose ID is the saved CustomerID)
    /// differently from the other workspaces in the list.
    /// </summary>
    public class SelectedCustomerToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && System.Convert.ToInt64(value, culture) == App.ViewModel?.CurrentSettings?.CustomerID)
                return Color.Blue;
            return Color.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
