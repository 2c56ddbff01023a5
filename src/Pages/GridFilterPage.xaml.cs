/*
 * Lets the user edit a data table's filter and sort conditions, kept in
 * DataTable.Parameters.qWhere and qOrder and changed in place. DataTable must be assigned before
 * the page appears, because OnAppearing reads its field definitions to build FilterFieldList from
 * the non-hidden columns, binds the page to itself and preselects the first item of each picker.
 * Conditions are added by the add command and the sort button, and removed by commands, list taps,
 * menu items and the delete button. The OK button leaves the page and then sends a
 * DataTableRefresh message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBRIRIO.TCP.Shared.Enums;
using OBRIRIO.WEB.Shared.Models;
using Beltetro.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Beltetro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridFilterPage: ContentPage
    {
        public XDataTable DataTable { get; set; }
        /// <summary>
        /// Backing field. The setter raises a change notification only when a different list
        /// instance is assigned, so bindings update once for each list that OnAppearing builds.
        /// </summary>
        private List<sDCol> _filterFieldList;

        public List<sDCol> FilterFieldList
        {
            get => _filterFieldList;
            set
            {
                if (value != _filterFieldList)
                {
                    _filterFieldList = value;
                    OnPropertyChanged(nameof(FilterFieldList));
                }
            }
        }

        public IList<string> ConditionsList { get; set; }
        public IList<string> SortConditionList { get; set; }

        public GridFilterPage()
        {
            InitializeComponent();
            Title = "Filter and Sort settings";
            ActionExecutor.CreateToolbarHomeItem(this);
            InitializeConditionList();
            InitializeSortConditionList();
            // The command properties have no change notification, so they are created here, before
            // OnAppearing sets BindingContext to the page.
            AddFilterConditionCommand = new Command(AddFilterCondition);
            DeleteFilterConditionCommand = new Command<object>(DeleteFilterCondition);
            DeleteSortConditionCommand = new Command<object>(DeleteSortCondition);
        }

        private void DeleteSortCondition(object item)
        {
            // Items that are not EParams are ignored, so a wrong command parameter removes
            // nothing.
            if (item is EParams eParam)
            {
                DataTable.Parameters.qOrder.Remove(eParam);
            }
        }

        private void InitializeSortConditionList()
        {
            SortConditionList = new List<string> {"ASC", "DESC"};
        }

        private void InitializeConditionList()
        {
            ConditionsList = new List<string> {"=", "LIKE", "<>", ">", "<", "<=", ">="};
        }

        private async void SortListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }
            
            // Only the Delete answer removes anything. It removes the list view's selected item,
            // not e.Item.
            var answer = await DisplayAlert("Remove sort item",             
                "To delete sort item click on Delete","Delete", "Cancel");
            if (answer)
            {
                DataTable.Parameters.qOrder.Remove(SortListView.SelectedItem as EParams);
            }
        }


        public Command AddFilterConditionCommand { get; set; }
        public Command DeleteFilterConditionCommand { get; set; }
        public Command<Object> DeleteSortConditionCommand { get; private set; }
        
        private bool CanAddFilterCondition(object x)
        {
            var selectedColumn = ColumnPicker.SelectedItem as sDCol;
            var selectedCondition = ConditionPicker.SelectedItem?.ToString();
            var inString = ValueEntry.Text;
            // True only when a column and a condition are chosen and the value text has at least
            // one non-whitespace character.
            return selectedColumn != null && !string.IsNullOrWhiteSpace(selectedCondition) &&
                   !string.IsNullOrWhiteSpace(inString);
        }

        private void AddFilterCondition(object x)
        {
            var selectedColumn = ColumnPicker.SelectedItem as sDCol;
            var selectedCondition = ConditionPicker.SelectedItem.ToString();
            if (selectedColumn != null && !string.IsNullOrWhiteSpace(selectedCondition))
            {
                // Every filter is stored with the string data type, whatever the column holds. It
                // takes the typed text as its value and carries both the column's system and
                // public names.
                FilterParam qWhere = new FilterParam
                {
                    Cond = selectedCondition,
                    DType = enDataType.String,
                    Val = ValueEntry.Text,
                    ValName = selectedColumn.SysName,
                    PubName = selectedColumn.PubName
                };
                DataTable.Parameters.qWhere.Add(qWhere);
            }
        }
        
        private void DeleteFilterCondition(object item)
        {
            if (item is EParams e)
            {
                DataTable.Parameters.qWhere.Remove(e);
            }
        }
        
        
        
        private void SortAddButton_OnClicked(object sender, EventArgs e)
        {
            // No column to sort by: every field is hidden.
            if (SortColumnPicker.SelectedIndex < 0) return;
            // The column is read from ItemsSource at the selected index, after the guard above has
            // excluded an index of -1.
            var selectedSortColumn = (sDCol)SortColumnPicker.ItemsSource[SortColumnPicker.SelectedIndex];
            // For sort entries Cond holds the direction, "ASC" or "DESC", and Val stays null.
            // ParName and ValName both hold the column's system name.
            FilterParam qOrder = new FilterParam
            {
                Cond = SortConditionPicker.SelectedItem as string,
                DType = enDataType.String,
                ParName = selectedSortColumn.SysName,
                Val = null,
                ValName = selectedSortColumn.SysName,
                PubName = selectedSortColumn.PubName
            };
            DataTable.Parameters.qOrder.Add(qOrder);
        }

        private void DeleteButton_OnClicked(object sender, EventArgs e)
        {
            if (WhereListView.SelectedItem != null)
            {
                DataTable.Parameters.qWhere.Remove(WhereListView.SelectedItem as EParams);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Only visible columns can be filtered or sorted. For example, five definitions with
            // two hidden give a three-entry list.
            FilterFieldList = DataTable.FieldDefinitions.Where(x => x.isHidden == false).ToList();
            // Set after FilterFieldList is built, so the pickers' item sources are bound before
            // their counts are checked below.
            BindingContext = this;

            if (ColumnPicker.ItemsSource?.Count > 0)
                ColumnPicker.SelectedIndex = 0;
            if (ConditionPicker.ItemsSource?.Count > 0)
                ConditionPicker.SelectedIndex = 0;

            if (SortColumnPicker.ItemsSource?.Count > 0)
                SortColumnPicker.SelectedIndex = 0;
            if (SortConditionPicker.ItemsSource.Count > 0)
                SortConditionPicker.SelectedIndex = 0;
        }
        
        private async void OKButton_OnClicked(object sender, EventArgs e)
        {
            try
            {
                // The page may be shown modally or pushed, so the modal stack decides which pop to
                // use.
                if (Navigation.ModalStack.Any(x => x == this))
                    await Navigation.PopModalAsync();
                else
                    await Navigation.PopAsync();

                // Sent only after navigation succeeds. If popping throws, an alert shows the
                // message and no refresh is sent.
                MessagingCenter.Send("DataTableRefresh", "DataTable");
                
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error on going back.", ex.Message, "OK");
            }
        }
        
        public void OnDelete(object sender, EventArgs e)
        {
            // The sender must be a MenuItem, or this cast throws. Its CommandParameter is taken as
            // the filter entry to remove.
            var menuItem = (MenuItem) sender;
            DataTable.Parameters.qWhere.Remove(menuItem.CommandParameter as EParams);
        }
    }
}
