/*
 * Drives a paged, filterable record list held in an XDataTable. RefreshData copies the workspace,
 * action and parameters into the table, then loads dataset actions, rebuilds the toolbar, sets the
 * page size, loads the model and then the rows, raising ActionsLoaded, DataModelLoaded and
 * DataLoaded after each stage. A failure in any stage skips the later stages and shows an alert.
 * Full-text search, the filter page and clearing the filter all edit DataTable.Parameters.qWhere
 * and then reload through Refresh. A qWhere entry named "__whereany" marks a full-text search,
 * which keeps it apart from conditions set on the filter page.
 */
using Beltetro.Common;
using OBRIRIO.TCP.Shared.Enums;
using OBRIRIO.WEB.Shared.Enums;
using OBRIRIO.WEB.Shared.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Beltetro.ViewModels
{
	public class GridViewModel : NavigationViewModel
	{
		#region [EVENTS]

		public event EventHandler ActionsLoaded;
		public event EventHandler DataModelLoaded;
		public event EventHandler DataLoaded;

		/// <summary>
		/// Called by RefreshData only after the dataset actions have loaded and the toolbar items
		/// have been rebuilt from them.
		/// </summary>
		void DoAfterDatasetActionsReload()
		{
			this.ActionsLoaded?.Invoke(this, null);
		}
		#endregion

		public XDataTable DataTable { get => _dataTable; set => SetProperty(ref _dataTable, value); }
		private XDataTable _dataTable = new XDataTable();

		#region [CONSTRUCTORS]
		~GridViewModel()
		{
			_dataTable = null;
		}

		/// <summary>
		/// Default page size, which is also listed in RowsPerPageList so the picker can select it.
		/// </summary>
		static readonly int RowsPerPageDefault = 100;
		private int _actualPage = 1;
		private int _rowsPerPage = RowsPerPageDefault;

		public GridViewModel() : base()
		{
			// Assigning the stored setting to itself raises PropertyChanged for GridShowFilter
			// without changing the setting.
			GridShowFilter = App.ViewModel.CurrentSettings.GridShowFilter;
			FullTextSearchCommand = new Command(async () => await DoFulltextSearch());
			OpenFilterCommand = GetOpenFilterCommand();
			ClearFilterCommand = new Command(ClearFilter);
            ExecuteActionOnSelectedRecordCommand = new Command<sAction>(async x => await ExecuteActionOnSelected(x));
			ExecuteRecordActionsCommand = new Command<DataRecord>(async (x) => await OpenRowActions(x));
			
			InitializeRowsPerPageList();
		}

		/// <summary>
		/// Removes every condition, including a full-text search entry, and then reloads with no
		/// filter.
		/// </summary>
		private async void ClearFilter(object obj)
		{
			DataTable.Parameters.qWhere = null;
			await Refresh();
		}

		private void InitializeRowsPerPageList()
		{
			// Page sizes offered for RowsPerPage, with the default of 100 placed between 80 and
			// 150.
			RowsPerPageList = new List<int>() { 10, 20, 30, 40, 50, 60, 80, RowsPerPageDefault,150, 200, 500, 1000 };
		}
		#endregion


		#region [DATA FUNCTIONS]
		/// <summary>
		/// Subclass hook that runs before the DataModelLoaded event is raised.
		/// </summary>
		protected virtual void AfterDataModelLoaded() { }
		private void DoAfterDataModelLoaded()
		{
			this.AfterDataModelLoaded();
			this.DataModelLoaded?.Invoke(this, null);
		}

		protected virtual void AfterDataLoaded() { }
		private void DoAfterDataLoaded()
		{
			this.AfterDataLoaded();
			this.DataLoaded?.Invoke(this, null);
		}

		public async Task RefreshData()
		{
			DataTable.WorkspaceID = Workspace.ID;
			// Falls back to the first action of the selected dashboard item. This runs before the
			// try, so if First throws on an empty list the exception reaches the caller and not
			// the alert.
			DataTable.Action = SelectedAction ?? SelectedDashboardItem.Actions.First();
			// The as cast leaves Params null when Parameters is not an IList<EParams>.
			DataTable.Parameters.Params = this.Parameters as IList<EParams>;
			// A DataRecord passed as Parameters becomes the selected record only when no record is
			// selected yet.
			if (DataTable.SelectedRecord == null && this.Parameters is DataRecord dr) DataTable.SelectedRecord = dr;

			IsBusy = true;
			try
			{
				// Empties the search box when qWhere holds no full-text entry, for example after
				// the filter page replaced it. IsBusy is already true here, so the
				// FullTextSearchText setter does not start another search.
				if (this.DataTable.Parameters?.qWhere == null || !this.DataTable.Parameters.qWhere.Where(x => x.ValName == "__whereany").Any())
					this.FullTextSearchText = null;

				// Load Dataset Actions first
				await DataTable.LoadDatasetActions();
				// Reached on the UI thread only if loading actions did not fail. On a failure the
				// await throws, so the model and rows are skipped and the catch shows its reason.
				CreateToolbarItems();
				DoAfterDatasetActionsReload();

				// Set Rows Per Page Count
				DataTable.Parameters.qRowsCount = RowsPerPage;
				// Load Model DataDefs.
				await DataTable.LoadModel();
				// Raised only after the model loads and before any rows are requested.
				this.DoAfterDataModelLoaded();

				// Retrieve Data
				await DataTable.LoadData();

				// Reached only when actions, model and rows have all loaded without throwing.
				this.DoAfterDataLoaded();
			}
			catch (Exception ex)
			{
				// An exception from any of the three loads is shown by its message, and the stages
				// after it are skipped.
				await Appl.MainPage.DisplayAlert("Error on loading data", $"{ex.Message}", "OK");
			}
			finally
			{
				// Clears the busy flag whether loading succeeded or failed.
				IsBusy = false;
			}
		}
		#endregion


		#region [TOOLBAR ITEMS] 

		/// <summary>
		/// Toolbar order is: base items, search toggle, filter, table view, carousel view, then
		/// dataset actions rendered in the header.
		/// </summary>
		protected override void DoCreateToolbarItems(ToolbarItemCollection toolItems)
		{

			base.DoCreateToolbarItems(toolItems);
			toolItems.Add(GetFulltextToolbarToggleCommand());
			toolItems.Add(GetToolbarFilter());

			toolItems.Add(GetShowAsSfGridToolbarItem());
			toolItems.Add(GetShowAsPagerToolbarItem());

			// If DataTable or its actions are null, the null-conditional chain passes null in
			// place of the filtered actions.
			var subact = ActionExecutor.CreateToolbarItemsFromActions(
						this,
						DataTable
						?.DatasetActions
						?.Where(x => x.ARender == enActionRender.InHeader),
						null
						, null
					);

			foreach (var i in subact)
			{
				toolItems.Add(i);
			}
		}



		private ToolbarItem GetFulltextToolbarToggleCommand() => new ToolbarItem()
		{
			Command = new Command(ToggleFulltextToolbar),
			Order = ToolbarItemOrder.Secondary,
			Text = "Toggle paging/search",
			Icon = "icon_pageview_white.png",
		};

		/// <summary>
		/// Writes the shared setting, so the change is kept in CurrentSettings and every
		/// GridViewModel reads the new value.
		/// </summary>
		private void ToggleFulltextToolbar(object obj)
		{
			this.GridShowFilter = !this.GridShowFilter;
		}



		/// <summary>
		/// Blank or whitespace text removes all conditions, including any from the filter page. Any
		/// other text replaces qWhere with one string entry. For example, "abc" gives a single
		/// EParams with Val "abc" and ValName "__whereany".
		/// </summary>
		private async Task DoFulltextSearch()
		{
			if (string.IsNullOrWhiteSpace(FullTextSearchText)) DataTable.Parameters.qWhere = null;
			else DataTable.Parameters.qWhere = new ObservableCollection<EParams>(new[] { new EParams() { DType = enDataType.String, Val = FullTextSearchText, ValName = "__whereany" } });

			
			await Refresh();
		}

		private ToolbarItem GetToolbarFilter()
		{
			var item = new ToolbarItem 
			{ 
				Text = "Filter", 
				Command = GetOpenFilterCommand(), 
				Icon = new FileImageSource { File = "icon_filter.png" },
				Order = ToolbarItemOrder.Secondary
			};
			// The item is enabled exactly while IsNotBusy is true in its binding context.
			item.SetBinding(MenuItem.IsEnabledProperty, "IsNotBusy");
			return item;
		}


		/// <summary>
		/// A full-text entry is cleared so the filter page opens without it, while conditions
		/// already set on the filter page are kept for editing. The page gets this same DataTable,
		/// so its edits change this table's parameters directly.
		/// </summary>
		private Command GetOpenFilterCommand()
		=> new Command(async (x) => {

			if (DataTable.Parameters.qWhere == null) DataTable.Parameters.qWhere = new ObservableCollection<EParams>();
			else if (DataTable.Parameters.qWhere.Any(f => f.ValName == "__whereany")) DataTable.Parameters.qWhere.Clear();

			if (DataTable.Parameters.qOrder == null) DataTable.Parameters.qOrder = new ObservableCollection<EParams>();

			var page = new Beltetro.Pages.GridFilterPage { DataTable = DataTable };
			await App.Navigator.NavigateDetailToPage(page, true);
		});

		/// <summary>
		/// The clone receives this table as SourceDataTable.
		/// </summary>
		public override void DoCloneNavVM(NavigationViewModel cloned)
		{
			base.DoCloneNavVM(cloned);
			cloned.SourceDataTable = DataTable;
		}

		#endregion

		#region [COMMANDS]

		public Command ClearFilterCommand { get; set; }

		public Command OpenFilterCommand { get; set; }
		public Command<sAction> ExecuteActionOnSelectedRecordCommand { get; set; }
		public Command<DataRecord> ExecuteRecordActionsCommand { get; set; }

		/// <summary>
		/// Does nothing unless both a record and an action are present. The action is set on a
		/// clone, so this view model's SelectedAction stays as it is.
		/// </summary>
		async Task ExecuteActionOnSelected(sAction act)
		{
			if(DataTable.SelectedRecord != null && act != null)
            {
				var subject = this.CloneNavVM<NavigationViewModel>();
				subject.SelectedAction = act;
				await Common.ActionExecutor.ExecuteAction(subject, DataTable.FieldDefinitions, DataTable.SelectedRecord);
            }
		}

		private ToolbarItem GetShowAsSfGridToolbarItem()
			=> new ToolbarItem
			{
				Command = new Command(NavigateToSfGrid),
				Order = ToolbarItemOrder.Secondary,
				Text = "Show as Table",
				Icon = "icon_table.png",
			};
		private ToolbarItem GetShowAsPagerToolbarItem()
			=> new ToolbarItem
			{
				Command = new Command(NavigateToPager),
				Order = ToolbarItemOrder.Secondary,
				Text = "Show as Carousel",
				Icon = "icon_carousel_white.png",
			};

		private async void NavigateToPager(object obj)
			=>await App.Navigator.NavigateToDataPagerView(this, false);
		

		private async void NavigateToSfGrid(object obj)
			=> await App.Navigator.NavigateToDataGridPage(this);
		#endregion

		#region [PROPERTIES]
		private IList<int> _rowsPerPageList;

		/// <summary>
		/// Current page number, raising change notification through SetProperty.
		/// </summary>
		public int ActualPage
		{
			get => _actualPage;
			set => SetProperty(ref _actualPage, value);
		}

		public string PagingInfoStr { get; set; }

		public Command NextPage { get; set; }
		public Command PreviousPage { get; set; }

		/// <summary>
		/// Values of zero or below are ignored. A refresh runs only when the value actually changes
		/// and the base RefreshCommand can execute, so setting 50 when the size is already 50 does
		/// not reload.
		/// </summary>
		public int RowsPerPage
		{
			get => _rowsPerPage;
			set
			{
				if (value > 0 && SetProperty(ref _rowsPerPage, value) && RefreshCommand.CanExecute(null)) RefreshCommand.Execute(null);
			}
		}


		public IList<int> RowsPerPageList
		{
			get => _rowsPerPageList;
			set => SetProperty(ref _rowsPerPageList, value);
		}

		/// <summary>
		/// Has no backing field: it reads and writes the app-wide setting, and the setter raises a
		/// change even when the value is unchanged.
		/// </summary>
		public bool GridShowFilter
		{
			get => App.ViewModel.CurrentSettings.GridShowFilter;
			set
			{
				App.ViewModel.CurrentSettings.GridShowFilter = value;
				OnPropertyChanged(nameof(GridShowFilter));
			}
		}

		public Command FullTextSearchCommand { get; set; }

		private string _fullTextSearchText;

		/// <summary>
		/// Typing non-blank text does not search; FullTextSearchCommand does. Clearing the text
		/// while not busy and with qWhere set starts DoFulltextSearch without awaiting it, which
		/// removes the conditions and reloads.
		/// </summary>
		public string FullTextSearchText
		{
			get => _fullTextSearchText;
			set
			{
				if (SetProperty(ref _fullTextSearchText, value) && string.IsNullOrWhiteSpace(value) && IsNotBusy)
					if (DataTable?.Parameters?.qWhere != null)
						DoFulltextSearch();

			}
		}


		public bool ForceReload { get; set; }
		#endregion
		
		#region [COMMANDS IMPLEMENTATION]

		public async Task OpenRowActions(DataRecord rowData)
		{
			// Only actions rendered in the row are offered for a record.
			var data = new System.Collections.ObjectModel.ObservableCollection<sAction>(DataTable.DatasetActions.Where(fn => fn.ARender == enActionRender.InRow));
			await ActionExecutor.ShowActionsPopup(this, data, DataTable.FieldDefinitions, rowData);
		}

		internal async Task OpenColumnActionsPopup(DataRecord rowData, string fieldName)
		{
			try
			{
				// Narrows row actions to the ones bound to the given column. Errors are shown in
				// an alert and are not rethrown.
				var data = new System.Collections.ObjectModel.ObservableCollection<sAction>(DataTable.DatasetActions.Where(fn => fn.ARender == enActionRender.InRow && fn.AtColumn == fieldName));
				await ActionExecutor.ShowActionsPopup(this, data, DataTable.FieldDefinitions, rowData);
			}
			catch (Exception ex)
			{
				await Appl.MainPage.DisplayAlert("Sharing error", ex.Message, "Cancel");
			}
		}



		/// <summary>
		/// Text-like types align to the start and numeric types to the end. Any other value, null
		/// included, is centered. For example, Decimal gives End.
		/// </summary>
		internal TextAlignment GetDataTypeTextAligment(enDataType? dataType)
		{
			switch (dataType)
			{
				case enDataType.String:
				case enDataType.Boolean:
				case enDataType.DateTime:
				case enDataType.ByteArray:
					return TextAlignment.Start;
				case enDataType.Byte:
				case enDataType.Int16:
				case enDataType.Int32:
				case enDataType.Int64:
				case enDataType.Decimal:
				case enDataType.Float:
				case enDataType.Double:
				case enDataType.Int:
					return TextAlignment.End;
				default:
					return TextAlignment.Center;
			}
		}

		/// <summary>
		/// The base refresh finishes before the data reload starts.
		/// </summary>
		public override async Task Refresh()
		{
			await base.Refresh();
			await this.RefreshData();
		}

		#endregion
	}
}
