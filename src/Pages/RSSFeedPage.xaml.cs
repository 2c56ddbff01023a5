/*
 * Binds the page to an externally assigned view model on appearing, runs its refresh command, and
 * unbinds on disappearing. It also matches the list's grid column count to the list width, both on
 * appearing and on each resize.
 */
using System;
using Beltetro.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Beltetro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RSSFeedPage : BasePage
    {
        /// <summary>
        /// Must be set before the page appears, because OnAppearing binds to it and executes its
        /// RefreshCommand.
        /// </summary>
        public RSSViewModel RSSFeedVM { get; set; }

        public RSSFeedPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            BindingContext = RSSFeedVM;
            RSSFeedVM.RefreshCommand.Execute(null);

            RecalculateListSpanCount();
        }

        protected override void OnDisappearing()
        {
            BindingContext = null;
            base.OnDisappearing();
        }

        private void rssFeedListView_SizeChanged(object sender, EventArgs e)
        {
            RecalculateListSpanCount();
        }

        private void RecalculateListSpanCount()
        {
            // Only a GridLayout has a span count; any other layout manager is left unchanged.
            if (rssFeedListView.LayoutManager is GridLayout gridLayout)
            {
                var currentWidth = rssFeedListView.Width;

                var currentSpanCount = gridLayout.SpanCount;
                // One column per about 600 units of width, using Math.Round's default to-even
                // rounding: 1500 gives 2.5, which rounds to 2, and 1700 gives 3.
                var newSpanCount = Convert.ToInt32(Math.Round(currentWidth / 600.0));

                // A width below 300, such as 0 before layout, rounds to 0, so the count is raised
                // to 1.
                if (newSpanCount < 1)
                {
                    newSpanCount = 1;
                }

                if (currentSpanCount != newSpanCount)
                {
                    gridLayout.SpanCount = newSpanCount;
                }
            }
        }
    }
}
