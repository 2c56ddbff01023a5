// Stand-in for the column types of the Syncfusion data grid (Syncfusion.SfDataGrid.XForms): written
// from their callers (ViewModels/SfGridViewModel.cs, Views/DashItemGridViewCell.xaml). A column says
// which value a cell shows (MappingName), how it is headed and formatted; SfDataGrid builds the cells.
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    /// <summary>The grid's column collection.</summary>
    public class Columns : ObservableCollection<GridColumn>
    {
    }

    /// <summary>A grid column: the cells of a <see cref="GridColumn"/> show the value at MappingName as text.</summary>
    public class GridColumn : BindableObject
    {
        private string _mappingName;
        private string _headerText;
        private bool _isHidden;
        private bool _allowEditing = true;
        private BindingBase _displayBinding;
        private BindingBase _valueBinding;
        private double _cellTextSize;
        private double _headerCellTextSize;
        private FontAttributes _headerFontAttribute = FontAttributes.Bold;
        private FontAttributes _fontAttribute;
        private TextAlignment _textAlignment = TextAlignment.Start;

        /// <summary>Property path of the value shown, e.g. "Name" or "Values[Name]".</summary>
        public string MappingName
        {
            get => _mappingName;
            set
            {
                _mappingName = value;
                // The default bindings follow the mapping name.
                if (_displayBinding is Binding display) display.Path = value ?? ".";
                if (_valueBinding is Binding edited) edited.Path = value ?? ".";
                OnPropertyChanged();
            }
        }

        /// <summary>Header caption; the mapping name when not set.</summary>
        public string HeaderText { get => _headerText; set => Set(ref _headerText, value); }

        public bool IsHidden { get => _isHidden; set => Set(ref _isHidden, value); }

        public bool AllowEditing { get => _allowEditing; set => Set(ref _allowEditing, value); }

        /// <summary>Binding of the shown value (path = MappingName). The grid only reads values.</summary>
        public BindingBase DisplayBinding
        {
            get => _displayBinding ?? (_displayBinding = new Binding(MappingName ?? "."));
            set => Set(ref _displayBinding, value);
        }

        /// <summary>Binding of the edited value (path = MappingName). The grid only reads values.</summary>
        public BindingBase ValueBinding
        {
            get => _valueBinding ?? (_valueBinding = new Binding(MappingName ?? "."));
            set => Set(ref _valueBinding, value);
        }

        /// <summary>Font size of the cells; the label default when 0.</summary>
        public double CellTextSize { get => _cellTextSize; set => Set(ref _cellTextSize, value); }

        /// <summary>Font size of the header cell; the label default when 0.</summary>
        public double HeaderCellTextSize { get => _headerCellTextSize; set => Set(ref _headerCellTextSize, value); }

        public FontAttributes HeaderFontAttribute { get => _headerFontAttribute; set => Set(ref _headerFontAttribute, value); }

        public FontAttributes FontAttribute { get => _fontAttribute; set => Set(ref _fontAttribute, value); }

        /// <summary>Horizontal alignment of the cell and header text.</summary>
        public TextAlignment TextAlignment { get => _textAlignment; set => Set(ref _textAlignment, value); }

        /// <summary>The text a cell shows for a value.</summary>
        internal virtual string FormatValue(object value)
        {
            return value?.ToString() ?? string.Empty;
        }

        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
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

    /// <summary>A column of dates shown with <see cref="Format"/>.</summary>
    public class GridDateTimeColumn : GridColumn
    {
        private string _format = "d";

        /// <summary>Date format string (current culture); "d" (short date) by default.</summary>
        public string Format { get => _format; set => Set(ref _format, value); }

        internal override string FormatValue(object value)
        {
            return CellFormat.Date(value, Format);
        }
    }

    /// <summary>A column of numbers shown with <see cref="NumberDecimalDigits"/> decimals.</summary>
    public class GridNumericColumn : GridColumn
    {
        private int _numberDecimalDigits = 2;

        public GridNumericColumn()
        {
            TextAlignment = TextAlignment.End;
        }

        public int NumberDecimalDigits { get => _numberDecimalDigits; set => Set(ref _numberDecimalDigits, value); }

        internal override string FormatValue(object value)
        {
            return CellFormat.Number(value, NumberDecimalDigits);
        }
    }

    /// <summary>A column whose cells are created from <see cref="CellTemplate"/>, bound to the row's item.</summary>
    public class GridTemplateColumn : GridColumn
    {
        private DataTemplate _cellTemplate;

        public DataTemplate CellTemplate { get => _cellTemplate; set => Set(ref _cellTemplate, value); }
    }
}
