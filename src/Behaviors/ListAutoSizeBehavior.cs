/*
 * Sets the list's HeightRequest to its row count times its row height. It recomputes when
 * ItemsSource or RowHeight changes and when an observable source adds or removes items. Replacing
 * ItemsSource moves the collection subscription to the new source. Headers, footers and separators
 * are not counted.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace Beltetro.Behaviors
{
    /// <summary>
    /// Makes a list exactly as high as its rows, so a list in a popup takes no more room than its
    /// items need.
    /// </summary>
    public class ListAutoSizeBehavior : Behavior<ListView>
    {
        /// <summary>
        /// Used whenever RowHeight is not positive, as when it is left unset.
        /// </summary>
        private const double DefaultRowHeight = 44;

        private ListView listView;
        private INotifyCollectionChanged observedItems;

        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            listView = bindable;
            listView.PropertyChanged += ListView_PropertyChanged;
            ObserveItems();
            UpdateHeight();
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            listView.PropertyChanged -= ListView_PropertyChanged;
            if (observedItems != null)
                observedItems.CollectionChanged -= Items_CollectionChanged;
            observedItems = null;
            listView = null;
            base.OnDetachingFrom(bindable);
        }

        private void ListView_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ListView.ItemsSourceProperty.PropertyName)
            {
                ObserveItems();
                UpdateHeight();
            }
            else if (e.PropertyName == ListView.RowHeightProperty.PropertyName)
            {
                UpdateHeight();
            }
        }

        /// <summary>
        /// The old source is unsubscribed first, so it no longer resizes this list. A source that
        /// raises no collection changes updates the height only when ItemsSource is reassigned.
        /// </summary>
        private void ObserveItems()
        {
            if (observedItems != null)
                observedItems.CollectionChanged -= Items_CollectionChanged;
            observedItems = listView.ItemsSource as INotifyCollectionChanged;
            if (observedItems != null)
                observedItems.CollectionChanged += Items_CollectionChanged;
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateHeight();
        }

        private void UpdateHeight()
        {
            // The whole source is enumerated to count it, and a null source gives a height of 0.
            // For example, 5 items with RowHeight unset give 5 × 44 = 220.
            var count = listView.ItemsSource?.Cast<object>().Count() ?? 0;
            var rowHeight = listView.RowHeight > 0 ? listView.RowHeight : DefaultRowHeight;
            listView.HeightRequest = count * rowHeight;
        }
    }
}
