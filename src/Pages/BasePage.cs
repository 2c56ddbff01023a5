using System.Collections.Generic;
using System.Collections.Specialized;
using Beltetro.Common;
using Beltetro.Interfaces;
using Xamarin.Forms;

namespace Beltetro.Pages
{
    /// <summary>
    /// Base of the app's content pages: shows a bindable collection of toolbar items (usually the
    /// view model's) in the page's toolbar, and releases its resources when the navigator drops it
    /// from the history.
    /// </summary>
    public class BasePage : ContentPage, ICleanable
    {
        public static readonly BindableProperty ToolbarItemsXProperty =
            BindableProperty.Create(nameof(ToolbarItemsX), typeof(ToolbarItemCollection), typeof(BasePage), null, propertyChanged: OnToolbarItemsXChanged);

        /// <summary>
        /// The items of ToolbarItemsX that are shown in ToolbarItems; items the page added itself
        /// are left alone.
        /// </summary>
        private readonly List<ToolbarItem> shownToolbarItems = new List<ToolbarItem>();

        public ToolbarItemCollection ToolbarItemsX
        {
            get { return (ToolbarItemCollection)GetValue(ToolbarItemsXProperty); }
            set { SetValue(ToolbarItemsXProperty, value); }
        }

        private static void OnToolbarItemsXChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var page = (BasePage)bindable;
            if (oldValue is ToolbarItemCollection oldItems)
                oldItems.CollectionChanged -= page.ToolbarItemsX_CollectionChanged;
            if (newValue is ToolbarItemCollection newItems)
                newItems.CollectionChanged += page.ToolbarItemsX_CollectionChanged;
            page.ShowToolbarItemsX();
        }

        private void ToolbarItemsX_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowToolbarItemsX();
        }

        private void ShowToolbarItemsX()
        {
            foreach (var item in shownToolbarItems)
                ToolbarItems.Remove(item);
            shownToolbarItems.Clear();

            if (ToolbarItemsX == null)
                return;

            foreach (var item in ToolbarItemsX)
            {
                ToolbarItems.Add(item);
                shownToolbarItems.Add(item);
            }
        }

        public void CleanUp()
        {
            DoCleanUp();
        }

        /// <summary>
        /// Called once the page has left the navigation history; derived pages release their view
        /// models and handlers here.
        /// </summary>
        protected virtual void DoCleanUp()
        {
            if (ToolbarItemsX != null)
                ToolbarItemsX.CollectionChanged -= ToolbarItemsX_CollectionChanged;
            foreach (var item in shownToolbarItems)
                ToolbarItems.Remove(item);
            shownToolbarItems.Clear();
        }
    }
}
