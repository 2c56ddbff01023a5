using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using OBRIRIO.WEB.Shared.Models;
using Xamarin.Forms;

namespace Beltetro.Models
{
    /// <summary>
    /// The workspace, dashboards and selections a screen works with, the parameters it was opened
    /// with, and its busy state and refresh.
    /// </summary>
    [Serializable]
    public class WorkspaceContextModel : WorkspaceContextBaseModel, IDisposable
    {
        private ObririoWorkspace _workspace;
        private ObservableCollection<sDash> _dashboards;
        private sDash _selectedDashboard;
        private sDashItem _selectedDashboardItem;
        private sAction _selectedAction;
        private object _parameters;
        private bool _isBusy;

        public WorkspaceContextModel()
        {
            RefreshCommand = new Command(async () => await RunRefresh(), () => IsNotBusy);

            // A context made outside navigation (such as a feed's model) starts in the workspace
            // and dashboard shown now; navigation overwrites these for the contexts it creates.
            if (App.ViewModel?.WorkspaceContext is WorkspaceContextModel current)
            {
                WorkspaceID = current.WorkspaceID;
                DashboardID = current.DashboardID;
                _workspace = current.Workspace;
                _dashboards = current.Dashboards;
                _selectedDashboard = current.SelectedDashboard;
            }
        }

        public ObririoWorkspace Workspace
        {
            get => _workspace;
            set => SetProperty(ref _workspace, value);
        }

        public ObservableCollection<sDash> Dashboards
        {
            get => _dashboards;
            set => SetProperty(ref _dashboards, value);
        }

        public sDash SelectedDashboard
        {
            get => _selectedDashboard;
            set => SetProperty(ref _selectedDashboard, value);
        }

        public sDashItem SelectedDashboardItem
        {
            get => _selectedDashboardItem;
            set => SetProperty(ref _selectedDashboardItem, value);
        }

        public sAction SelectedAction
        {
            get => _selectedAction;
            set => SetProperty(ref _selectedAction, value);
        }

        /// <summary>
        /// What the screen was opened with: key parameters (IList of EParams), a record
        /// (DataRecord) or the fields of an edit form (IEnumerable of DParams).
        /// </summary>
        public object Parameters
        {
            get => _parameters;
            set => SetProperty(ref _parameters, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (SetProperty(ref _isBusy, value))
                {
                    OnPropertyChanged(nameof(IsNotBusy));
                    RefreshCommand.ChangeCanExecute();
                }
            }
        }

        public bool IsNotBusy => !IsBusy;

        /// <summary>
        /// Runs Refresh while IsBusy is set; disabled while busy. A failure is shown as an alert.
        /// </summary>
        [JsonIgnore]
        public Command RefreshCommand { get; }

        [JsonIgnore]
        public Application Appl => Application.Current;

        private async Task RunRefresh()
        {
            IsBusy = true;
            try
            {
                await Refresh();
            }
            catch (Exception ex)
            {
                await Appl.MainPage.DisplayAlert("Error on refresh", ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Announces the dashboards and selection again, so views re-read them (and the top menu
        /// re-applies its settings). Screens override this to reload their own data after it.
        /// </summary>
        public virtual Task Refresh()
        {
            OnPropertyChanged(nameof(Dashboards));
            OnPropertyChanged(nameof(SelectedDashboard));
            OnPropertyChanged(nameof(SelectedDashboardItem));
            return Task.CompletedTask;
        }

        /// <summary>
        /// A copy of where this context is: the IDs (taken from the selections where set) and the
        /// workspace, dashboards and selections themselves.
        /// </summary>
        public WorkspaceContextBaseModel GetWorkspaceContext()
        {
            return new WorkspaceContextModel
            {
                WorkspaceID = Workspace?.ID ?? WorkspaceID,
                DashboardID = SelectedDashboard?.ID ?? DashboardID,
                DashboardItemID = SelectedDashboardItem?.ID ?? DashboardItemID,
                Workspace = Workspace,
                Dashboards = Dashboards,
                SelectedDashboard = SelectedDashboard,
                SelectedDashboardItem = SelectedDashboardItem,
                SelectedAction = SelectedAction,
                Parameters = Parameters
            };
        }

        /// <summary>
        /// Lets go of the workspace, dashboards, selections and parameters once the screen is gone.
        /// </summary>
        public void Dispose()
        {
            _workspace = null;
            _dashboards = null;
            _selectedDashboard = null;
            _selectedDashboardItem = null;
            _selectedAction = null;
            _parameters = null;
        }
    }
}
