// Stand-in for the column types of the Syncfusion data grid (Syncfusion.SfDataGrid.XForms): written
// from their callers (ViewModels/SfGridViewModel.cs, Views/DashItemGridViewCell.xaml). A column says
// which value a cell shows (MappingName), how it is headed and formatted; SfDataGrid builds the cells.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    /// <summary>The grid's column collection.</summary>
    public class Columns : ObservableCollection<GridColumn>
    {
    }

    /// <summary>A grid column: the cells of a <see cref="GridColumn"/> show the value at MappingName as text.</summary>
    public class GridColumn
    {
        /// <summary>Property path of the value shown, e.g. "Name" or "Values[Name]".</summary>
        public string MappingName { get; set; }

        /// <summary>Header caption; the mapping name when not set.</summary>
        public string HeaderText { get; set; }

        public bool IsHidden { get; set; }

        public bool AllowEditing { get; set; } = true;

        /// <summary>The grid reads values by MappingName and never writes them back; callers only set the binding's Mode.</summary>
        public BindingBase DisplayBinding { get; } = new Binding();

        /// <summary>The grid reads values by MappingName and never writes them back; callers only set the binding's Mode.</summary>
        public BindingBase ValueBinding { get; } = new Binding();

        /// <summary>Font size of the cells; the label default when 0.</summary>
        public double CellTextSize { get; set; }

        /// <summary>Font size of the header cell; the label default when 0.</summary>
        public double HeaderCellTextSize { get; set; }

        public FontAttributes HeaderFontAttribute { get; set; }

        public FontAttributes FontAttribute { get; set; }

        /// <summary>Horizontal alignment of the cell and header text.</summary>
        public TextAlignment TextAlignment { get; set; }

        /// <summary>The text a cell shows for a value.</summary>
        internal virtual string FormatValue(object value)
        {
            return value?.ToString() ?? string.Empty;
        }
    }

    /// <summary>A column of text cells.</summary>
    public class GridTextColumn : GridColumn
    {
    }

    /// <summary>A column of switches, on for a true value.</summary>
    public class GridSwitchColumn : GridColumn
    {
    }

    /// <summary>A column of images; the value is image bytes, base64 text, a URL or a file name.</summary>
    public class GridImageColumn : GridColumn
    {
    }

    /// <summary>A column of dates shown as short dates (current culture).</summary>
    public class GridDateTimeColumn : GridColumn
    {
        internal override string FormatValue(object value)
        {
            return CellFormat.Date(value, "d");
        }
    }

    /// <summary>A column of numbers shown with <see cref="NumberDecimalDigits"/> decimals.</summary>
    public class GridNumericColumn : GridColumn
    {
        public int NumberDecimalDigits { get; set; } = 2;

        internal override string FormatValue(object value)
        {
            return CellFormat.Number(value, NumberDecimalDigits);
        }
    }

    /// <summary>A column whose cells are created from <see cref="CellTemplate"/>, bound to the row's item.</summary>
    public class GridTemplateColumn : GridColumn
    {
        public DataTemplate CellTemplate { get; set; }
    }
}
