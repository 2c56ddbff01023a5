/*
 * Binds a view model's data table to a Syncfusion data grid and styles it for the current visual
 * theme. The base GridPage calls SetUpEvents and CleanupEvents and raises the data-loaded and
 * model-loaded handlers. Those handlers push the grid changes onto the main thread. When the model
 * loads, DoRefreshGrid replaces the columns with the view model's column set. When the data loads,
 * the rows are wrapped in QueryableViewExt. DoCleanUp empties the grid and drops the MainGrid
 * reference, so later event handlers must tolerate a null grid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Beltetro.Models;
using Beltetro.ViewModels;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace Beltetro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SfGridPage : GridPage
    {
        public SfGridPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            // The theme is applied before base.OnAppearing. A failure is shown in an alert, not
            // thrown.
            await AdjustVisualsFromTheme();

            base.OnAppearing();
        }

        protected override void SetUpEvents()
        {
            base.SetUpEvents();

            // CleanupEvents removes this subscription again, guarded because DoCleanUp may already
            // have set MainGrid to null.
            MainGrid.GridLoaded += DataGrid_GridLoaded;
        }

        protected override void CleanupEvents()
        {
            base.CleanupEvents();

            if (MainGrid != null)
            {
                MainGrid.GridLoaded -= DataGrid_GridLoaded;
            }
        }

        protected override void GridVM_DataLoaded(object sender, EventArgs e)
        {
            base.GridVM_DataLoaded(sender, e);

            Device.BeginInvokeOnMainThread(() =>
            {
                // The data source is wrapped together with the grid itself, so the grid works
                // through QueryableViewExt rather than through the raw source.
                MainGrid.ItemsSource = new Common.QueryableViewExt(GridVM.DataTable.DataSource, MainGrid);
                // Switching to None first makes the LastColumnFill assignment a change of value
                // even when the sizer already held it.
                MainGrid.ColumnSizer = ColumnSizer.None;
                MainGrid.ColumnSizer = ColumnSizer.LastColumnFill;
            });
        }

        protected override void GridVM_DataModelLoaded(object sender, EventArgs e)
        {
            base.GridVM_DataModelLoaded(sender, e);

            Device.BeginInvokeOnMainThread(() =>
            {
                DoRefreshGrid(MainGrid);
            });
        }

        protected override void DoCleanUp()
        {
            MainGrid.Columns.Clear();
            MainGrid.ItemsSource = new List<string>();
            MainGrid.Columns = new Columns();

            MainGrid = null;

            base.DoCleanUp();
        }

        private void DoRefreshGrid(SfDataGrid dataGrid)
        {
            // Without a grid model there are no columns to build, so the grid keeps its previous
            // configuration.
            if (GridVM.DataTable.GridModel == null) { return; }

            dataGrid.AutoGenerateColumns = false;

            dataGrid.AllowEditing = false;
            dataGrid.AllowSorting = true;
            dataGrid.AllowResizingColumn = true;
            dataGrid.AllowTriStateSorting = true;
            dataGrid.AllowMultiSorting = true;
            dataGrid.AllowDraggingColumn = true;
            // This is null when GridVM is not an SfGridViewModel.
            dataGrid.Columns = (GridVM as SfGridViewModel)?.GridColumns;

            // This replaces the sort collection with a JSON round-trip copy of itself.
            MainGrid.SortColumnDescriptions = CloneExtension.CloneJson(MainGrid.SortColumnDescriptions);
        }

        private void DataGrid_GridLoaded(object sender, GridLoadedEventArgs e)
        {
            // The view can still be null at this point, and then live updates keep their default
            // mode.
            if (MainGrid.View != null) 
                MainGrid.View.LiveDataUpdateMode = Syncfusion.Data.LiveDataUpdateMode.AllowDataShaping;
        }

        /// <summary>
        /// The handler attaches on every call. Row index 0 keeps its default height, and hidden
        /// columns do not count toward the height of other rows.
        /// </summary>
        private static void SetGridAutoRowHeight(SfDataGrid dataGrid)
        {
            dataGrid.QueryRowHeight += (sender, e) =>
            {
                if (e.RowIndex != 0)
                {
                    var rowSizingOptions = new GridRowSizingOptions { CanIncludeHiddenColumns = false };
                    e.Height = SfDataGridHelpers.GetRowHeight(dataGrid, e.RowIndex, rowSizingOptions);
                    e.Handled = false;
                }
            };
        }

        private async Task AdjustVisualsFromTheme()
        {
            try
            {
                ApplySfGridTheme(MainGrid);
            }
            catch (Exception e)
            {
                await DisplayAlert("Error", "Error on theme change: " + e.Message, "OK");
            }
        }

        private static void ApplySfGridTheme(SfDataGrid sfGrid)
        {
            var visTheme = GridPage.GetCurrentSettings().VisualTheme;

            switch (visTheme)
            {
                case VisualThemeEnum.None:
                    var dService = DependencyService.Get<Interfaces.IThemeChanger>();

                    // When the theme service is absent or reports any name other than "dark", the
                    // light style is used.
                    if (dService?.GetThemeName() == "dark")
                        sfGrid.GridStyle = new DarkSfGridStyle();
                    else
                        sfGrid.GridStyle = new LightSfGridStyle();
                    break;
                // Any theme value not listed here leaves the grid's current style unchanged.
                case VisualThemeEnum.Light:
                    sfGrid.GridStyle = new LightSfGridStyle();
                    break;
                case VisualThemeEnum.Dark:
                    sfGrid.GridStyle = new DarkSfGridStyle();
                    break;
            }
        }
    }
}
