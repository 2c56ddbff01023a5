// Stand-in for the Syncfusion SfListView control: a one-cell Grid (pages set Grid.ColumnSpacing and
// Grid.RowSpacing on the list, which only a Grid accepts) whose child is a StackLayout holding, for
// each item of its DataSource (ItemsSource after Filter), the view made from ItemTemplate (or
// SelectedItemTemplate for the selected item), group header views when the DataSource has
// GroupDescriptors, and the footer view. A tap on an item or group header runs TapCommand; a tap
// on a header also collapses/expands its group when allowed. Taps do not select: SelectedItem
// comes from its binding.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    public enum AutoFitMode
    {
        Height
    }

    public enum SelectionMode
    {
        None
    }

    public class ItemTappedEventArgs : EventArgs
    {
        internal ItemTappedEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        /// <summary>The tapped item, or the GroupResult of a tapped group header.</summary>
        public object ItemData { get; }
    }

    public class ItemDisappearingEventArgs : EventArgs
    {
    }

    public class SfListView : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null, propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty TapCommandProperty =
            BindableProperty.Create(nameof(TapCommand), typeof(ICommand), typeof(SfListView));

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay, propertyChanged: OnSelectedItemChanged);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: OnLookChanged);

        public static readonly BindableProperty SelectedItemTemplateProperty =
            BindableProperty.Create(nameof(SelectedItemTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: OnLookChanged);

        public static readonly BindableProperty GroupHeaderTemplateProperty =
            BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: OnLookChanged);

        public static readonly BindableProperty FooterTemplateProperty =
            BindableProperty.Create(nameof(FooterTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: OnLookChanged);

        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(Orientation), typeof(SfListView), Orientation.Vertical, propertyChanged: OnLookChanged);

        public static readonly BindableProperty ItemSpacingProperty =
            BindableProperty.Create(nameof(ItemSpacing), typeof(Thickness), typeof(SfListView), default(Thickness), propertyChanged: OnLookChanged);

        public static readonly BindableProperty LayoutManagerProperty =
            BindableProperty.Create(nameof(LayoutManager), typeof(LayoutBase), typeof(SfListView), null, propertyChanged: OnLayoutManagerChanged);

        /// <summary>
        /// The item and header views sit in this StackLayout, which does not scroll: only a
        /// ScrollView around the list moves them. Syncfusion's list scrolls and reuses its item
        /// views itself.
        /// </summary>
        private readonly StackLayout panel = new StackLayout { Spacing = 0 };
        // Item and group header views in display order; their index is the row index.
        private readonly List<View> rows = new List<View>();
        private readonly List<object> collapsedGroupKeys = new List<object>();
        private DataSource.DataSource dataSource;
        private INotifyCollectionChanged observedSource;

        public SfListView()
        {
            Children.Add(panel);
            DataSource = new DataSource.DataSource();
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>Executed on each tap with the ItemTappedEventArgs as parameter.</summary>
        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public DataTemplate SelectedItemTemplate
        {
            get => (DataTemplate)GetValue(SelectedItemTemplateProperty);
            set => SetValue(SelectedItemTemplateProperty, value);
        }

        public DataTemplate GroupHeaderTemplate
        {
            get => (DataTemplate)GetValue(GroupHeaderTemplateProperty);
            set => SetValue(GroupHeaderTemplateProperty, value);
        }

        public DataTemplate FooterTemplate
        {
            get => (DataTemplate)GetValue(FooterTemplateProperty);
            set => SetValue(FooterTemplateProperty, value);
        }

        public Orientation Orientation
        {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        /// <summary>Space around each item view.</summary>
        public Thickness ItemSpacing
        {
            get => (Thickness)GetValue(ItemSpacingProperty);
            set => SetValue(ItemSpacingProperty, value);
        }

        // The following only record the page's choice: the pages that set SelectionBackgroundColor also
        // set SelectedItemTemplate (the selected look), taps never select, item views size to their content.
        public Color SelectionBackgroundColor { get; set; }

        /// <summary>
        /// Since taps never select, SelectionMode and SelectionBackgroundColor change nothing here,
        /// unlike Syncfusion's list, which selects the tapped item and paints it with that color.
        /// </summary>
        public SelectionMode SelectionMode { get; set; }

        public AutoFitMode AutoFitMode { get; set; }

        public bool IsStickyHeader { get; set; }

        /// <summary>
        /// The footer is the last child of the StackLayout and moves with the items, and no header
        /// is kept in place either. Syncfusion's list keeps a sticky header or footer fixed while
        /// the items scroll.
        /// </summary>
        public bool IsStickyFooter { get; set; }

        public bool IsScrollBarVisible { get; set; }

        public LayoutBase LayoutManager
        {
            get => (LayoutBase)GetValue(LayoutManagerProperty);
            set => SetValue(LayoutManagerProperty, value);
        }

        /// <summary>Filters and groups ItemsSource; a list always has one.</summary>
        public DataSource.DataSource DataSource
        {
            get => dataSource;
            set
            {
                if (dataSource != null)
                    dataSource.Changed -= DataSource_Changed;
                dataSource = value;
                dataSource.Changed += DataSource_Changed;
                dataSource.Source = ItemsSource;
            }
        }

        /// <summary>When true, a tap on a group header hides or shows that group's items.</summary>
        public bool AllowGroupExpandCollapse { get; set; }

        internal View GetRow(int rowIndex)
        {
            if (rowIndex < 0 || rowIndex >= rows.Count)
                throw new ArgumentOutOfRangeException(nameof(rowIndex));
            return rows[rowIndex];
        }

        internal void Rebuild()
        {
            panel.Children.Clear();
            rows.Clear();
            panel.Orientation = Orientation == Orientation.Horizontal ? StackOrientation.Horizontal : StackOrientation.Vertical;

            if (ItemsSource != null)
            {
                if (dataSource.Groups.Count > 0)
                {
                    foreach (var group in dataSource.Groups)
                    {
                        if (GroupHeaderTemplate != null)
                        {
                            var header = CreateView(GroupHeaderTemplate, group);
                            AddTap(header, group);
                            rows.Add(header);
                            panel.Children.Add(header);
                        }
                        if (!collapsedGroupKeys.Contains(group.Key))
                            AddItems(group.Items);
                    }
                }
                else
                {
                    AddItems(dataSource.Items);
                }
            }

            if (FooterTemplate != null)
            {
                // The footer keeps the list's own BindingContext.
                var footer = CreateView(FooterTemplate, null);
                panel.Children.Add(footer);
            }
        }

        private void AddItems(IList items)
        {
            var span = LayoutManager is GridLayout grid && grid.SpanCount > 1 ? grid.SpanCount : 1;
            Grid table = null;
            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var selected = SelectedItem != null && Equals(item, SelectedItem);
                var view = CreateView(selected && SelectedItemTemplate != null ? SelectedItemTemplate : ItemTemplate, item);
                var m = view.Margin;
                var s = ItemSpacing;
                view.Margin = new Thickness(m.Left + s.Left, m.Top + s.Top, m.Right + s.Right, m.Bottom + s.Bottom);
                AddTap(view, item);
                rows.Add(view);

                if (span == 1)
                {
                    panel.Children.Add(view);
                    continue;
                }
                if (table == null)
                {
                    table = new Grid();
                    for (int c = 0; c < span; c++)
                        table.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    panel.Children.Add(table);
                }
                Grid.SetRow(view, i / span);
                Grid.SetColumn(view, i % span);
                table.Children.Add(view);
            }
        }

        /// <summary>
        /// Makes the view of a template (a selector picks one for the item; a ViewCell gives its
        /// View). With a context the view is bound to it, otherwise it inherits the list's.
        /// </summary>
        private View CreateView(DataTemplate template, object context)
        {
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(context, this);

            View view;
            var content = template?.CreateContent();
            if (content is ViewCell cell)
            {
                if (context != null)
                    cell.BindingContext = context;
                view = cell.View;
                cell.View = null;
            }
            else
            {
                view = (View)content;
            }

            if (context != null)
                view.BindingContext = context;
            return view;
        }

        private void AddTap(View view, object itemData)
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => OnTapped(itemData);
            view.GestureRecognizers.Add(tap);
        }

        private void OnTapped(object itemData)
        {
            if (!IsEnabled)
                return;

            var args = new ItemTappedEventArgs(itemData);
            if (TapCommand != null && TapCommand.CanExecute(args))
                TapCommand.Execute(args);

            if (itemData is GroupResult group && AllowGroupExpandCollapse)
            {
                if (!collapsedGroupKeys.Remove(group.Key))
                    collapsedGroupKeys.Add(group.Key);
                Rebuild();
            }
        }

        private void DataSource_Changed(object sender, EventArgs e)
        {
            // Rebuild makes every item, header and footer view anew, so any change drops state
            // held in the old views, whereas Syncfusion's list updates only the items that
            // changed.
            Rebuild();
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            dataSource.Refresh();
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (SfListView)bindable;
            if (list.observedSource != null)
                list.observedSource.CollectionChanged -= list.Source_CollectionChanged;
            list.observedSource = newValue as INotifyCollectionChanged;
            if (list.observedSource != null)
                list.observedSource.CollectionChanged += list.Source_CollectionChanged;
            list.collapsedGroupKeys.Clear();
            list.dataSource.Source = (IEnumerable)newValue;
        }

        private static void OnLookChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SfListView)bindable).Rebuild();
        }

        private static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Only a selected look needs the views made again.
            var list = (SfListView)bindable;
            if (list.SelectedItemTemplate != null)
                list.Rebuild();
        }

        private static void OnLayoutManagerChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (SfListView)bindable;
            if (oldValue is LayoutBase oldLayout)
                oldLayout.ListView = null;
            if (newValue is LayoutBase newLayout)
                newLayout.ListView = list;
            list.Rebuild();
        }
    }
}
