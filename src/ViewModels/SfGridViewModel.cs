/*
 * Builds Syncfusion data-grid columns from the loaded data table's field definitions and turns
 * grid taps and long presses into action popups. After the base class loads the data model,
 * AfterDataModelLoaded rebuilds GridColumns, with each column bound to the row's Values entry for
 * its field. A tap opens the row's actions, and a long press maps the pressed column back to its
 * field name and opens that column's actions. A secondary toolbar item navigates to a list page
 * for this same view model.
 */
using OBRIRIO.TCP.Shared.Enums;
using OBRIRIO.WEB.Shared.Models;
using Newtonsoft.Json;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Beltetro.Common;
using Beltetro;

namespace Beltetro.ViewModels
{
    public class SfGridViewModel : GridViewModel
    {

        #region Fields

        /// <summary>
        /// Null until AfterDataModelLoaded first runs, and replaced as a whole on each later load.
        /// </summary>
        private Columns _gridColumns;

        #endregion Fields

        public Columns GridColumns
        {
            get { return _gridColumns; }
        }
        public Command GridTappedCommand { get; set; }
        public Command GridLongPressedCommand { get; set; }

        public SfGridViewModel()
        {
            // The view passes the grid's event args as the command parameter, and the handlers
            // cast it to GridTappedEventArgs or GridLongPressedEventArgs.
            GridTappedCommand = new Command(DataGridTapped);
            GridLongPressedCommand = new Command(DataGridLongPressed);
        }

        protected override void AfterDataModelLoaded()
        {
            base.AfterDataModelLoaded();
            _gridColumns = CreateGridColumns(DataTable);
        }

        private Columns CreateGridColumns(XDataTable DataTable)
        {
            var columns = new Columns();
            foreach (var field in DataTable.FieldDefinitions)
            {
                // Each column binds through an indexer on the row's Values, so a field with
                // SysName "Price" gets the path Values[Price]; the long-press handler strips this
                // wrapper to recover the name.
                var bindingPath = $"Values[{field.SysName}]";
                // A field without a data type falls back to the enum's default value when its
                // column type is chosen.
                var dataType = field.DType ?? default(enDataType);

                GridColumn col;
                // The column type is picked in order: a Proto starting with "isimage" wins, then
                // Boolean as a read-only check box template, otherwise the data type decides.
                if (field.Proto != null && field.Proto.StartsWith("isimage"))
                {
                    col = new GridImageColumn();
                }
                else if (field.DType == enDataType.Boolean && App.IsNotAndroidOrHigherThanKitKat)
                {
                    // When the platform condition fails, a Boolean field reaches the else branch
                    // and becomes a GridSwitchColumn.
                    col = new GridTemplateColumn()
                    {
                        MappingName = bindingPath,
                        CellTemplate = new DataTemplate(() =>
                        {
                            var box = new SfCheckBox()
                            {
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Center,
                                IsEnabled = false,
                                HeightRequest = 30,
                                WidthRequest = 30
                            };
                            // The check box binds to the same Values path as its column and is
                            // disabled, so it only displays the value.
                            box.SetBinding(SfCheckBox.IsCheckedProperty, bindingPath);
                            return box;
                        })
                    };
                }
                else
                {
                    col = (GridColumn)Activator.CreateInstance(GetSfGridColumnType(dataType));
                    // Only Decimal, Double and Float keep the numeric column's default decimal
                    // digits; other numeric types such as Int32 or Byte are shown with 0 decimals.
                    if (col is GridNumericColumn && (dataType == enDataType.Decimal || dataType == enDataType.Double || dataType == enDataType.Float) == false)
                    {
                        (col as GridNumericColumn).NumberDecimalDigits = 0;
                    }
                }

                // Set in every branch, including the template column, which already set it in its
                // initializer.
                col.MappingName = bindingPath;

                col.HeaderText = field.PubName;
                col.IsHidden = field.isHidden;
                // Every column is read-only with one-way bindings, so nothing entered in the grid
                // flows back into the row values.
                col.AllowEditing = false;
                col.DisplayBinding.Mode = BindingMode.OneWay;
                col.ValueBinding.Mode = BindingMode.OneWay;


                col.CellTextSize = 12;
                col.HeaderCellTextSize = 12;

                // A column whose SysName matches the AtColumn of at least one dataset action gets
                // italic cells and a bold italic header; all other columns get only a bold header.
                if (DataTable.DatasetActions != null && DataTable.DatasetActions.Where(a => a.AtColumn == field.SysName).Any())
                {
                    col.HeaderFontAttribute = FontAttributes.Bold | FontAttributes.Italic;
                    col.FontAttribute = FontAttributes.Italic;
                }
                else
                {
                    col.HeaderFontAttribute = FontAttributes.Bold;
                }

                // Uses the raw nullable DType, not the defaulted value computed above.
                col.TextAlignment = GetDataTypeTextAligment(field.DType);

                columns.Add(col);

            }
            return columns;
        }

        private Type GetSfGridColumnType(enDataType dataType)
        {
            // ByteArray and any type not listed keep this text column.
            Type ret = typeof(GridTextColumn);

            switch (dataType)
            {
                case enDataType.String:
                    ret = typeof(GridTextColumn);
                    break;
                case enDataType.Boolean:
                    ret = typeof(GridSwitchColumn);
                    break;
                case enDataType.Byte:
                    ret = typeof(GridNumericColumn);
                    break;
                case enDataType.Int16:
                case enDataType.Int32:
                case enDataType.Int64:
                case enDataType.Decimal:
                case enDataType.Float:
                case enDataType.Double:
                case enDataType.Int:
                    ret = typeof(GridNumericColumn);
                    break;
                case enDataType.DateTime:
                    ret = typeof(GridDateTimeColumn);
                    break;
                case enDataType.ByteArray:
                    break;
                default:
                    ret = typeof(GridTextColumn);
                    break;
            }

            return ret;
        }

        private async void DataGridTapped(object parameter)
        {
            var args = parameter as GridTappedEventArgs;

            // Taps whose RowData is not a DataRecord are ignored.
            if (!(args.RowData is DataRecord rec)) return;

            await OpenRowActions(rec);
        }

        private async void DataGridLongPressed(object parameter)
        {
            var args = parameter as GridLongPressedEventArgs;

            if (!(args.RowData is DataRecord rec)) return;

            // The pressed column index is used directly, so GridColumns must be in the same order
            // as the grid's columns.
            var columnDef = GridColumns[args.RowColumnIndex.ColumnIndex];

            // Reverses the binding path, so "Values[Price]" becomes "Price", the field's SysName.
            var columnName = columnDef.MappingName.Replace("Values[", "").Replace("]", "");

            await OpenColumnActionsPopup(rec, columnName);
        }

        private ToolbarItem GetShowAsDataListToolbarItem()
        {
            var openPage = new Command(this.NavigateToDataList);

            var showAsListItem = new ToolbarItem { Command = openPage, Order = ToolbarItemOrder.Secondary, Text = "Show as List", Icon = "icon_list_white.png" };

            return showAsListItem;
        }

        protected override void DoCreateToolbarItems(ToolbarItemCollection toolItems)
        {
            base.DoCreateToolbarItems(toolItems);
            // Appended after whatever items the base class added.
            toolItems.Add(GetShowAsDataListToolbarItem());
        }

        private async void NavigateToDataList(object obj)
        {
            await App.Navigator.NavigateToDataListPage(this);
        }
    }
}
