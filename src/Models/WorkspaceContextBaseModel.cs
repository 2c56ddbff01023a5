using Beltetro.Common;

namespace Beltetro.Models
{
    /// <summary>
    /// Where the user is: the IDs of the workspace, dashboard and dashboard item shown.
    /// </summary>
    public class WorkspaceContextBaseModel : ModelBase
    {
        private int _workspaceID;
        private int? _dashboardID;
        private int? _dashboardItemID;

        public int WorkspaceID
        {
            get => _workspaceID;
            set => SetProperty(ref _workspaceID, value);
        }

        public int? DashboardID
        {
            get => _dashboardID;
            set => SetProperty(ref _dashboardID, value);
        }

        public int? DashboardItemID
        {
            get => _dashboardItemID;
            set => SetProperty(ref _dashboardItemID, value);
        }
    }
}
