// Stand-in for the Syncfusion data grid control (Syncfusion.SfDataGrid.XForms): written from its callers
// (Pages/SfGridPage.xaml(.cs), Views/DashItemGridViewCell.xaml, ViewModels/SfGridViewModel.cs). It is a
// Grid (the app's XAML sets Grid spacing on it) holding one inner Grid of real views: a header row, then one row per record with one cell
// per visible column, each read through the column's MappingName. A tap on a cell runs
// GridTappedCommand (a header tap also sorts when AllowSorting); SendLongPressed runs GridLongPressedCommand.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Syncfusion.Data;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public class SfDataGrid : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfDataGrid), null,
                propertyChanged: (bindable, oldValue, newValue) => ((SfDataGrid)bindable).OnItemsSourceChanged());

        public static readonly BindableProperty GridTappedCommandProperty =
            BindableProperty.Create(nameof(GridTappedCommand), typeof(ICommand), typeof(SfDataGrid));

        public static readonly BindableProperty GridLongPressedCommandProperty =
            BindableProperty.Create(nameof(GridLongPressedCommand), typeof(ICommand), typeof(SfDataGrid));

        private const double DefaultTextSize = 14;

        private readonly Dictionary<View, CellInfo> _cells = new Dictionary<View, CellInfo>();
        private Columns _columns;
        private SortColumnDescriptionCollection _sortColumnDescriptions;
        private GridQueryableCollectionViewWrapper _view;
        private DataGridStyle _gridStyle = new DataGridStyle();
        private ColumnSizer _columnSizer = ColumnSizer.None;
        private double _headerRowHeight = 40;
        private double _rowHeight = 40;
        private bool _loadPending;
        private bool _initialized;

        public SfDataGrid()
        {
            Columns = new Columns();
            SortColumnDescriptions = new SortColumnDescriptionCollection();
            _initialized = true;
            Refresh();
        }

        public event EventHandler<GridLoadedEventArgs> GridLoaded;

        public event EventHandler<QueryRowHeightEventArgs> QueryRowHeight;

        /// <summary>The records: any IEnumerable, or a GridQueryableCollectionViewWrapper made for this grid.</summary>
        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public ICommand GridTappedCommand
        {
            get => (ICommand)GetValue(GridTappedCommandProperty);
            set => SetValue(GridTappedCommandProperty, value);
        }

        public ICommand GridLongPressedCommand
        {
            get => (ICommand)GetValue(GridLongPressedCommandProperty);
            set => SetValue(GridLongPressedCommandProperty, value);
        }

        /// <summary>The view over ItemsSource the rows come from; null without an items source.</summary>
        public ICollectionViewAdv View => _view;

        public Columns Columns
        {
            get => _columns;
            set
            {
                if (_columns != null)
                {
                    _columns.CollectionChanged -= Columns_CollectionChanged;
                }
                // No columns (e.g. a null assigned) is an empty collection.
                _columns = value ?? new Columns();
                _columns.CollectionChanged += Columns_CollectionChanged;
                Refresh();
            }
        }

        /// <summary>The sort order of the rows; replaced as a whole or changed in place.</summary>
        public SortColumnDescriptionCollection SortColumnDescriptions
        {
            get => _sortColumnDescriptions;
            set
            {
                if (_sortColumnDescriptions != null)
                {
                    _sortColumnDescriptions.CollectionChanged -= Refresh;
                }
                _sortColumnDescriptions = value ?? new SortColumnDescriptionCollection();
                _sortColumnDescriptions.CollectionChanged += Refresh;
                Refresh();
            }
        }

        /// <summary>The pages set false: the grid shows Columns and never makes columns of its own.</summary>
        public bool AutoGenerateColumns { get; set; }

        public ColumnSizer ColumnSizer { get => _columnSizer; set { _columnSizer = value; Refresh(); } }

        public DataGridStyle GridStyle { get => _gridStyle; set { _gridStyle = value ?? new DataGridStyle(); Refresh(); } }

        /// <summary>Height of the header row; 0 hides it.</summary>
        public double HeaderRowHeight { get => _headerRowHeight; set { _headerRowHeight = value; Refresh(); } }

        public double RowHeight { get => _rowHeight; set { _rowHeight = value; Refresh(); } }

        /// <summary>Tapping a header cell sorts by that column.</summary>
        public bool AllowSorting { get; set; }

        /// <summary>A third tap on a sorted header removes its sorting.</summary>
        public bool AllowTriStateSorting { get; set; }

        /// <summary>Sorting by a header keeps the sorting by the other columns.</summary>
        public bool AllowMultiSorting { get; set; }

        /// <summary>Cells are read-only in this grid: it never writes values back.</summary>
        public bool AllowEditing { get; set; }

        /// <summary>Columns keep their order and width here: there is no dragging or resizing on the device.</summary>
        public bool AllowResizingColumn { get; set; }

        public bool AllowDraggingColumn { get; set; }

        /// <summary>All rows are built: the device shows every row.</summary>
        public bool EnableDataVirtualization { get; set; }

        /// <summary>No row header column is shown by this grid; only false is meaningful.</summary>
        public bool ShowRowHeader { get; set; }

        /// <summary>
        /// Nothing reads this value here, unlike Syncfusion's grid, where it sets how scrolling
        /// behaves past the first and last row.
        /// </summary>
        public VerticalOverScrollMode VerticalOverScrollMode { get; set; }

        /// <summary>Raises GridLongPressed / GridLongPressedCommand for the cell that holds <paramref name="cell"/>.</summary>
        public void SendLongPressed(View cell)
        {
            // The grid itself never detects a long press in this stub: only a caller of this
            // method runs GridLongPressedCommand, whereas Syncfusion's grid raises it from the
            // touch on the cell.
            Element element = cell;
            CellInfo info = null;
            while (element != null && element != this && !(element is View view && _cells.TryGetValue(view, out info)))
            {
                element = element.Parent;
            }
            if (info == null)
            {
                return;
            }

            var args = new GridLongPressedEventArgs(info.Index, info.RowData);
            var command = GridLongPressedCommand;
            if (command != null && command.CanExecute(args))
            {
                command.Execute(args);
            }
        }

        /// <summary>Height a row's cells need for their text (row 0 = header); hidden columns have no cells.</summary>
        internal double MeasureRowHeight(int rowIndex)
        {
            double height = 0;
            foreach (var cell in _cells.Where(c => c.Value.Index.RowIndex == rowIndex))
            {
                height = Math.Max(height, MeasureCell(cell.Key));
            }
            return height > 0 ? height : (rowIndex == 0 ? HeaderRowHeight : RowHeight);
        }

        private void OnItemsSourceChanged()
        {
            if (_view != null && !ReferenceEquals(_view, ItemsSource))
            {
                _view.CollectionChanged -= View_CollectionChanged;
                _view.Detach();
            }

            switch (ItemsSource)
            {
                case GridQueryableCollectionViewWrapper wrapper:
                    _view = wrapper;
                    break;
                case IEnumerable items:
                    _view = new GridQueryableCollectionViewWrapper(items, this);
                    break;
                default:
                    _view = null;
                    break;
            }

            if (_view != null)
            {
                _view.CollectionChanged += View_CollectionChanged;
            }
            _loadPending = _view != null;
            Refresh();
        }

        private void View_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        private void Refresh(object sender, NotifyCollectionChangedEventArgs e)
        {
            Refresh();
        }

        /// <summary>Builds the Grid of cells from the columns and the view's records.</summary>
        private void Refresh()
        {
            if (!_initialized)
            {
                return;
            }

            _cells.Clear();
            // Each call builds every cell anew and swaps the whole inner Grid in. Any change to a
            // record, a column or the sort order therefore remakes all cells, and anything held
            // only in the old cell views is lost. Syncfusion's grid instead reuses its row views.
            var grid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            var visible = Columns.Select((column, index) => new { column, index }).Where(c => c.column != null && !c.column.IsHidden).ToList();

            for (var i = 0; i < visible.Count; i++)
            {
                // Only Star and LastColumnFill give star widths. Every other sizer, None included,
                // sizes columns to their content here, whereas Syncfusion's grid gives columns
                // under None a fixed default width.
                var star = ColumnSizer == ColumnSizer.Star || (ColumnSizer == ColumnSizer.LastColumnFill && i == visible.Count - 1);
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = star ? GridLength.Star : GridLength.Auto });
            }

            var gridRow = 0;
            if (HeaderRowHeight > 0)
            {
                for (var i = 0; i < visible.Count; i++)
                {
                    AddCell(grid, CreateHeaderCell(visible[i].column), gridRow, i, new RowColumnIndex(0, visible[i].index), null);
                }
                grid.RowDefinitions.Add(new RowDefinition { Height = GetRowHeight(0, HeaderRowHeight) });
                gridRow++;
            }

            var records = _view?.Records ?? (IReadOnlyList<object>)new object[0];
            for (var r = 0; r < records.Count; r++)
            {
                var record = records[r];
                var background = GridStyle.GetRecordBackgroundColor();
                for (var i = 0; i < visible.Count; i++)
                {
                    var cell = CreateRecordCell(visible[i].column, record);
                    cell.BackgroundColor = background;
                    AddCell(grid, cell, gridRow, i, new RowColumnIndex(r + 1, visible[i].index), record);
                }
                grid.RowDefinitions.Add(new RowDefinition { Height = GetRowHeight(r + 1, RowHeight) });
                gridRow++;
            }

            // The inner Grid has no scrolling of its own, so every row takes the height it needs,
            // unlike Syncfusion's grid, which scrolls its rows itself.
            Children.Clear();
            Children.Add(grid);

            if (_loadPending)
            {
                _loadPending = false;
                GridLoaded?.Invoke(this, new GridLoadedEventArgs());
            }
        }

        private GridLength GetRowHeight(int rowIndex, double height)
        {
            var args = new QueryRowHeightEventArgs(rowIndex, height);
            QueryRowHeight?.Invoke(this, args);
            var result = args.Handled ? args.Height : height;
            return result > 0 ? new GridLength(result) : GridLength.Auto;
        }

        private void AddCell(Grid grid, View cell, int gridRow, int gridColumn, RowColumnIndex index, object rowData)
        {
            Grid.SetRow(cell, gridRow);
            Grid.SetColumn(cell, gridColumn);
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => OnCellTapped(index, rowData);
            cell.GestureRecognizers.Add(tap);
            _cells[cell] = new CellInfo(index, rowData);
            grid.Children.Add(cell);
        }

        private void OnCellTapped(RowColumnIndex index, object rowData)
        {
            var args = new GridTappedEventArgs(rowData);
            var command = GridTappedCommand;
            if (command != null && command.CanExecute(args))
            {
                command.Execute(args);
            }

            if (index.RowIndex == 0 && AllowSorting)
            {
                SortBy(Columns[index.ColumnIndex].MappingName);
            }
        }

        /// <summary>A header tap: unsorted -> ascending -> descending -> (tri-state) unsorted, else ascending.</summary>
        private void SortBy(string columnName)
        {
            var current = SortColumnDescriptions.FirstOrDefault(d => d.ColumnName == columnName);
            var descriptions = AllowMultiSorting
                ? SortColumnDescriptions.Where(d => d != current).ToList()
                : new List<SortColumnDescription>();

            if (current == null)
            {
                descriptions.Add(new SortColumnDescription { ColumnName = columnName, SortDirection = ListSortDirection.Ascending });
            }
            else if (current.SortDirection == ListSortDirection.Ascending)
            {
                descriptions.Add(new SortColumnDescription { ColumnName = columnName, SortDirection = ListSortDirection.Descending });
            }
            else if (!AllowTriStateSorting)
            {
                descriptions.Add(new SortColumnDescription { ColumnName = columnName, SortDirection = ListSortDirection.Ascending });
            }

            var sorted = new SortColumnDescriptionCollection();
            foreach (var description in descriptions)
            {
                sorted.Add(description);
            }
            SortColumnDescriptions = sorted;
        }

        private View CreateHeaderCell(GridColumn column)
        {
            var text = string.IsNullOrEmpty(column.HeaderText) ? column.MappingName : column.HeaderText;
            var sorting = SortColumnDescriptions.FirstOrDefault(d => d.ColumnName == column.MappingName);
            if (sorting != null)
            {
                text += sorting.SortDirection == ListSortDirection.Ascending ? " ▲" : " ▼";
            }

            var label = new Label
            {
                Text = text,
                FontAttributes = column.HeaderFontAttribute,
                HorizontalTextAlignment = column.TextAlignment,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = GridStyle.GetHeaderForegroundColor(),
                BackgroundColor = GridStyle.GetHeaderBackgroundColor(),
                Padding = new Thickness(4, 0)
            };
            if (column.HeaderCellTextSize > 0)
            {
                label.FontSize = column.HeaderCellTextSize;
            }
            return label;
        }

        private View CreateRecordCell(GridColumn column, object record)
        {
            View cell;
            switch (column)
            {
                case GridTemplateColumn template when template.CellTemplate != null:
                    cell = CreateTemplateCell(template.CellTemplate, record);
                    break;
                case GridSwitchColumn _:
                    cell = new Switch
                    {
                        IsToggled = CellFormat.Boolean(ReadValue(column, record)),
                        IsEnabled = AllowEditing && column.AllowEditing,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center
                    };
                    break;
                case GridImageColumn _:
                    cell = new Image { Source = ToImageSource(ReadValue(column, record)), Aspect = Aspect.AspectFit };
                    break;
                default:
                    var label = new Label
                    {
                        Text = column.FormatValue(ReadValue(column, record)),
                        FontAttributes = column.FontAttribute,
                        HorizontalTextAlignment = column.TextAlignment,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = GridStyle.GetRecordForegroundColor(),
                        Padding = new Thickness(4, 0)
                    };
                    if (column.CellTextSize > 0)
                    {
                        label.FontSize = column.CellTextSize;
                    }
                    cell = label;
                    break;
            }
            cell.BindingContext = record;
            return cell;
        }

        private View CreateTemplateCell(DataTemplate template, object record)
        {
            if (template is DataTemplateSelector selector)
            {
                template = selector.SelectTemplate(record, this);
            }
            var content = template.CreateContent();
            return content as View ?? (content as ViewCell)?.View ?? new Label();
        }

        private object ReadValue(GridColumn column, object record)
        {
            return _view.GetValueGetter(column.MappingName)(column.MappingName, record);
        }

        private static ImageSource ToImageSource(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case ImageSource source:
                    return source;
                case byte[] bytes:
                    return ImageSource.FromStream(() => new MemoryStream(bytes));
                case string text when text.Length == 0:
                    return null;
                case string text when Uri.TryCreate(text, UriKind.Absolute, out var uri) && (uri.Scheme == "http" || uri.Scheme == "https"):
                    return ImageSource.FromUri(uri);
                case string text:
                    try
                    {
                        var data = Convert.FromBase64String(text);
                        return ImageSource.FromStream(() => new MemoryStream(data));
                    }
                    catch (FormatException)
                    {
                        return ImageSource.FromFile(text);
                    }
                default:
                    return null;
            }
        }

        private static double MeasureCell(View cell)
        {
            if (cell is Label label)
            {
                return TextHeight(label.Text, label.FontSize);
            }
            return cell.HeightRequest > 0 ? cell.HeightRequest : 0;
        }

        private static double TextHeight(string text, double fontSize)
        {
            var lines = string.IsNullOrEmpty(text) ? 1 : text.Split('\n').Length;
            var size = fontSize > 0 ? fontSize : DefaultTextSize;
            return lines * size * 1.5 + 8;
        }

        private sealed class CellInfo
        {
            public CellInfo(RowColumnIndex index, object rowData)
            {
                Index = index;
                RowData = rowData;
            }

            public RowColumnIndex Index { get; }

            public object RowData { get; }
        }
    }
}
