// Stand-in for the Syncfusion SfListView layout managers: LinearLayout lists items one after the
// other; GridLayout puts them in rows of SpanCount columns.
using System;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public abstract class LayoutBase : BindableObject
    {
        /// <summary>The list this layout is the LayoutManager of.</summary>
        internal SfListView ListView { get; set; }
    }

    public class LinearLayout : LayoutBase
    {
        /// <summary>
        /// Brings a row (item or group header, in display order) into view within the nearest
        /// enclosing ScrollView. Throws while the list has no such row yet.
        /// </summary>
        public void ScrollToRowIndex(int rowIndex, bool disableAnimation = false)
        {
            if (ListView == null)
                throw new InvalidOperationException("The layout belongs to no list.");

            var row = ListView.GetRow(rowIndex);
            for (var element = ListView.Parent; element != null; element = element.Parent)
            {
                if (element is ScrollView scrollView)
                {
                    _ = scrollView.ScrollToAsync(row, ScrollToPosition.MakeVisible, !disableAnimation);
                    return;
                }
            }
        }
    }

    public class GridLayout : LayoutBase
    {
        public static readonly BindableProperty SpanCountProperty =
            BindableProperty.Create(nameof(SpanCount), typeof(int), typeof(GridLayout), 2,
                propertyChanged: (bindable, oldValue, newValue) => ((GridLayout)bindable).ListView?.Rebuild());

        /// <summary>Number of items per row.</summary>
        public int SpanCount
        {
            get => (int)GetValue(SpanCountProperty);
            set => SetValue(SpanCountProperty, value);
        }
    }
}
