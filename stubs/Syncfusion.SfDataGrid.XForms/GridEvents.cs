// Stand-in for the event and option types of the Syncfusion data grid (Syncfusion.SfDataGrid.XForms):
// written from their callers (ViewModels/SfGridViewModel.cs, Pages/SfGridPage.xaml.cs).
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Syncfusion.SfDataGrid.XForms
{
    /// <summary>A cell position: row 0 is the header row, data rows count from 1; columns index the grid's Columns.</summary>
    public struct RowColumnIndex
    {
        public RowColumnIndex(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        public int RowIndex { get; }

        public int ColumnIndex { get; }
    }

    public class GridTappedEventArgs : EventArgs
    {
        public GridTappedEventArgs(object rowData)
        {
            RowData = rowData;
        }

        /// <summary>The item of the tapped row; null for the header row.</summary>
        public object RowData { get; }
    }

    public class GridLongPressedEventArgs : EventArgs
    {
        public GridLongPressedEventArgs(RowColumnIndex rowColumnIndex, object rowData)
        {
            RowColumnIndex = rowColumnIndex;
            RowData = rowData;
        }

        public RowColumnIndex RowColumnIndex { get; }

        /// <summary>The item of the pressed row; null for the header row.</summary>
        public object RowData { get; }
    }

    /// <summary>Raised when the grid has built its rows for a new items source.</summary>
    public class GridLoadedEventArgs : EventArgs
    {
    }

    /// <summary>Asks for the height of a row (0 = header); a handler sets Height and Handled to apply it.</summary>
    public class QueryRowHeightEventArgs : EventArgs
    {
        public QueryRowHeightEventArgs(int rowIndex, double height)
        {
            RowIndex = rowIndex;
            Height = height;
        }

        public int RowIndex { get; }

        public double Height { get; set; }

        public bool Handled { get; set; }
    }

    public class GridRowSizingOptions
    {
        /// <summary>The page sets false: hidden columns have no cells and never count when measuring a row.</summary>
        public bool CanIncludeHiddenColumns { get; set; }
    }

    public static class SfDataGridHelpers
    {
        /// <summary>The height the cells of a row need to show their whole text.</summary>
        public static double GetRowHeight(SfDataGrid dataGrid, int rowIndex, GridRowSizingOptions options)
        {
            return dataGrid.MeasureRowHeight(rowIndex);
        }
    }

    public enum ColumnSizer
    {
        /// <summary>Each column as wide as its content.</summary>
        None,
        /// <summary>Columns as wide as their content, the last visible one fills the rest.</summary>
        LastColumnFill,
        /// <summary>All visible columns share the width equally.</summary>
        Star
    }

    public enum VerticalOverScrollMode
    {
        None
    }

    /// <summary>Sorting of the rows by one column (MappingName).</summary>
    public class SortColumnDescription
    {
        public string ColumnName { get; set; }

        public ListSortDirection SortDirection { get; set; }
    }

    /// <summary>The sort order of the grid, first description first.</summary>
    public class SortColumnDescriptionCollection : ObservableCollection<SortColumnDescription>
    {
    }
}
