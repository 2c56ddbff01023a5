using Xamarin.Forms;

namespace Beltetro.Views
{
    /// <summary>
    /// A list view that tells whether it is scrolled to its first row (AtStartOfList), so views
    /// above it can show only while the list is at its start.
    /// </summary>
    public class ListViewEx : ListView
    {
        private static readonly BindablePropertyKey AtStartOfListPropertyKey =
            BindableProperty.CreateReadOnly(nameof(AtStartOfList), typeof(bool), typeof(ListViewEx), true);

        public static readonly BindableProperty AtStartOfListProperty = AtStartOfListPropertyKey.BindableProperty;

        public ListViewEx()
        {
            Scrolled += ListViewEx_Scrolled;
        }

        public bool AtStartOfList
        {
            get { return (bool)GetValue(AtStartOfListProperty); }
        }

        private void ListViewEx_Scrolled(object sender, ScrolledEventArgs e)
        {
            SetValue(AtStartOfListPropertyKey, e.ScrollY <= 0);
        }
    }
}
