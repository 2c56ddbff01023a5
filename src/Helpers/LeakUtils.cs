using Syncfusion.ListView.XForms;

namespace Beltetro.Helpers
{
    public static class LeakUtils
    {
        /// <summary>
        /// Detaches a list from its items and templates, so a page that is dropped no longer
        /// keeps its view model and cell views alive through the list.
        /// </summary>
        public static void CleanSfListView(SfListView listView)
        {
            if (listView == null)
                return;

            listView.ItemsSource = null;
            listView.ItemTemplate = null;
            listView.TapCommand = null;
            listView.BindingContext = null;
        }
    }
}
