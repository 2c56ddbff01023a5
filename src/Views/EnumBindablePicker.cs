using System;
using System.Linq;
using Xamarin.Forms;

namespace Beltetro.Views
{
    /// <summary>
    /// A picker offering every value of the enum T; SelectedItem is the chosen value.
    /// </summary>
    public class EnumBindablePicker<T> : Picker where T : struct
    {
        public EnumBindablePicker()
        {
            ItemsSource = Enum.GetValues(typeof(T)).Cast<T>().ToList();
        }
    }
}
