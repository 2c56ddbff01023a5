using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using OBRIRIO.TCP.Shared.Enums;
using OBRIRIO.WEB.Shared.Enums;
using OBRIRIO.WEB.Shared.Models;
using Xamarin.Forms;

namespace Beltetro.Common
{
    /// <summary>
    /// The query of a data set: where conditions, sort order, key parameters and row count.
    /// </summary>
    public class XDataTableParameters : ModelBase
    {
        private ObservableCollection<EParams> _qWhere;
        private ObservableCollection<EParams> _qOrder;
        private IList<EParams> _params;
        private int _qRowsCount;

        public ObservableCollection<EParams> qWhere { get => _qWhere; set => SetProperty(ref _qWhere, value); }

        public ObservableCollection<EParams> qOrder { get => _qOrder; set => SetProperty(ref _qOrder, value); }

        /// <summary>
        /// Key parameters (ParName = column) restricting the rows by equality.
        /// </summary>
        public IList<EParams> Params { get => _params; set => SetProperty(ref _params, value); }

        /// <summary>
        /// Most rows to load; 0 loads all.
        /// </summary>
        public int qRowsCount { get => _qRowsCount; set => SetProperty(ref _qRowsCount, value); }
    }

    /// <summary>
    /// One data set of a workspace as the pages show it: its actions, field definitions and rows,
    /// the query that loads them and the record the user is on.
    /// </summary>
    public class XDataTable : ModelBase
    {
        private sAction _action;
        private ObservableCollection<sAction> _datasetActions;
        private ObservableCollection<sDCol> _fieldDefinitions;
        private ObservableCollection<DataRecord> _dataSource;
        private DataRecord _selectedRecord;
        private object _gridModel;

        public XDataTable()
        {
            Parameters = new XDataTableParameters();
            PreviousRecordCommand = new Command(() => MoveSelection(-1), () => SelectedRecordIndex > 0);
            NextRecordCommand = new Command(() => MoveSelection(1), () => DataSource != null && SelectedRecordIndex < DataSource.Count - 1);
        }

        public int WorkspaceID { get; set; }

        /// <summary>
        /// The action that opened the data set; its IDDst is the data set.
        /// </summary>
        public sAction Action { get => _action; set => SetProperty(ref _action, value); }

        public XDataTableParameters Parameters { get; }

        public ObservableCollection<sAction> DatasetActions { get => _datasetActions; private set => SetProperty(ref _datasetActions, value); }

        public ObservableCollection<sDCol> FieldDefinitions { get => _fieldDefinitions; private set => SetProperty(ref _fieldDefinitions, value); }

        /// <summary>
        /// The model of the loaded data set (null until LoadModel has run).
        /// </summary>
        public object GridModel { get => _gridModel; private set => SetProperty(ref _gridModel, value); }

        public ObservableCollection<DataRecord> DataSource { get => _dataSource; private set => SetProperty(ref _dataSource, value); }

        public DataRecord SelectedRecord
        {
            get => _selectedRecord;
            set
            {
                if (SetProperty(ref _selectedRecord, value))
                    OnPositionChanged();
            }
        }

        public ICommand PreviousRecordCommand { get; }

        public ICommand NextRecordCommand { get; }

        public bool IsMoreThanOneRecord => DataSource?.Count > 1;

        /// <summary>
        /// "i / n": the position of the selected record among the loaded rows.
        /// </summary>
        public string SelectedRecordPositionText => $"{SelectedRecordIndex + 1} / {DataSource?.Count ?? 0}";

        public bool FilterIsEnabled => Parameters.qWhere?.Any() == true || Parameters.qOrder?.Any() == true;

        /// <summary>
        /// The where conditions and sort order as text, e.g. "Name LIKE 'a%'; Order by Price DESC".
        /// </summary>
        public string FilterAsText
        {
            get
            {
                var parts = new List<string>();
                if (Parameters.qWhere?.Any() == true)
                    parts.Add(string.Join(" AND ", Parameters.qWhere.Select(w => w.ValName == "__whereany"
                        ? $"Full text '{w.Val}'"
                        : $"{FieldCaption(w.ValName)} {w.Cond} '{w.Val}'")));
                if (Parameters.qOrder?.Any() == true)
                    parts.Add("Order by " + string.Join(", ", Parameters.qOrder.Select(o => $"{FieldCaption(o.ValName)} {o.Cond}")));
                return string.Join("; ", parts);
            }
        }

        private int DatasetID => Action.IDDst;

        private int SelectedRecordIndex => DataSource == null || SelectedRecord == null ? -1 : DataSource.IndexOf(SelectedRecord);

        public async Task LoadDatasetActions()
        {
            DatasetActions = await App.ViewModel.ObririoClient.GetDatasetActions(WorkspaceID, DatasetID);
        }

        public async Task LoadModel()
        {
            FieldDefinitions = await App.ViewModel.ObririoClient.GetDatasetModel(WorkspaceID, DatasetID);
            GridModel = FieldDefinitions;
        }

        /// <summary>
        /// Loads the rows of the query; values are converted to the types of their fields. The
        /// selected record moves to its row among the new ones (none when it is gone).
        /// </summary>
        public async Task LoadData()
        {
            var query = new
            {
                Parameters.qWhere,
                Parameters.qOrder,
                Parameters.Params,
                Parameters.qRowsCount
            };
            var answer = await App.ViewModel.ObririoClient.GetDatasetData(WorkspaceID, DatasetID, query);
            var rows = answer.Rows ?? new List<DataRecord>();
            foreach (var row in rows)
                ConvertValues(row);

            var selected = SelectedRecord;
            DataSource = new ObservableCollection<DataRecord>(rows);
            SelectedRecord = GetRowFromRecord(selected);
            OnPropertyChanged(nameof(IsMoreThanOneRecord));
            OnPropertyChanged(nameof(FilterIsEnabled));
            OnPropertyChanged(nameof(FilterAsText));
            OnPositionChanged();
        }

        /// <summary>
        /// The loaded row that stands for the given record: the record itself, a row with the same
        /// values, or else the row with the same value in the record's first field; null when none.
        /// </summary>
        public DataRecord GetRowFromRecord(DataRecord record)
        {
            if (record == null || DataSource == null)
                return null;
            if (DataSource.Contains(record))
                return record;

            var fields = (FieldDefinitions ?? Enumerable.Empty<sDCol>())
                .Where(f => !IsImageField(f) && f.DType != enDataType.ByteArray && record.Values.ContainsKey(f.SysName))
                .Select(f => f.SysName)
                .ToList();
            if (fields.Count == 0)
                return null;
            var found = DataSource.FirstOrDefault(row => fields.All(f => Equals(row[f], record[f])));
            if (found == null)
                found = DataSource.FirstOrDefault(row => Equals(row[fields[0]], record[fields[0]]));
            return found;
        }

        /// <summary>
        /// The edit control for a data type. Binary data has no editor and is not shown.
        /// </summary>
        public static enEditType DataTypeToEnEdit(enDataType? dataType)
        {
            switch (dataType)
            {
                case enDataType.Boolean:
                    return enEditType.cCheckBox;
                case enDataType.DateTime:
                    return enEditType.cDateTime;
                case enDataType.Byte:
                case enDataType.Int16:
                case enDataType.Int32:
                case enDataType.Int64:
                case enDataType.Int:
                    return enEditType.cInteger;
                case enDataType.Decimal:
                case enDataType.Float:
                case enDataType.Double:
                    return enEditType.cDecimal;
                case enDataType.ByteArray:
                    return enEditType.cInvis;
                case enDataType.String:
                default:
                    return enEditType.cTextBox;
            }
        }

        private void MoveSelection(int step)
        {
            var index = SelectedRecordIndex + step;
            if (DataSource != null && index >= 0 && index < DataSource.Count)
                SelectedRecord = DataSource[index];
        }

        private void OnPositionChanged()
        {
            OnPropertyChanged(nameof(SelectedRecordPositionText));
            ((Command)PreviousRecordCommand).ChangeCanExecute();
            ((Command)NextRecordCommand).ChangeCanExecute();
        }

        private string FieldCaption(string sysName)
        {
            return FieldDefinitions?.FirstOrDefault(f => f.SysName == sysName)?.PubName ?? sysName;
        }

        private static bool IsImageField(sDCol field)
        {
            return field.Proto != null && field.Proto.StartsWith("isimage");
        }

        /// <summary>
        /// JSON gives numbers as long/double and dates and binary data as text: each value is
        /// turned into its field's type, and pictures (Proto "isimage...") into an ImageSource.
        /// </summary>
        private void ConvertValues(DataRecord row)
        {
            if (FieldDefinitions == null)
                return;
            foreach (var field in FieldDefinitions)
            {
                if (row.Values.TryGetValue(field.SysName, out var value) && value != null)
                    row.Values[field.SysName] = ConvertValue(field, value);
            }
        }

        private static object ConvertValue(sDCol field, object value)
        {
            var culture = CultureInfo.InvariantCulture;
            if (IsImageField(field) || field.DType == enDataType.ByteArray)
            {
                // Binary data comes as base64, a picture also as the address it is loaded from.
                if (!(value is string text))
                    return value;
                if (IsImageField(field) && Uri.TryCreate(text, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                    return ImageSource.FromUri(uri);
                byte[] bytes;
                try
                {
                    bytes = Convert.FromBase64String(text);
                }
                catch (FormatException)
                {
                    return value;
                }
                if (IsImageField(field))
                    return ImageSource.FromStream(() => new MemoryStream(bytes));
                return bytes;
            }

            switch (field.DType)
            {
                case enDataType.String:
                    return Convert.ToString(value, culture);
                case enDataType.Boolean:
                    return Convert.ToBoolean(value, culture);
                case enDataType.Byte:
                    return Convert.ToByte(value, culture);
                case enDataType.Int16:
                    return Convert.ToInt16(value, culture);
                case enDataType.Int32:
                case enDataType.Int:
                    return Convert.ToInt32(value, culture);
                case enDataType.Int64:
                    return Convert.ToInt64(value, culture);
                case enDataType.Decimal:
                    return Convert.ToDecimal(value, culture);
                case enDataType.Float:
                    return Convert.ToSingle(value, culture);
                case enDataType.Double:
                    return Convert.ToDouble(value, culture);
                case enDataType.DateTime:
                    return value is string date ? DateTime.Parse(date, culture, DateTimeStyles.RoundtripKind) : Convert.ToDateTime(value, culture);
                default:
                    return value;
            }
        }
    }
}
