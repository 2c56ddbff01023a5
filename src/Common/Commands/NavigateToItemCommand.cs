using System.Threading.Tasks;
using Beltetro.Models;

namespace Beltetro.Common.Commands
{
    /// <summary>
    /// Opens a side-menu entry (BasicNavItem): a dashboard entry (no Parent) opens that
    /// dashboard; an item entry opens that item of its parent dashboard. Other parameters are
    /// ignored.
    /// </summary>
    public class NavigateToItemCommand : NavigationCommand
    {
        protected override async Task ExecuteAsync(object parameter)
        {
            if (!(parameter is BasicNavItem item) || item.Id == null)
                return;

            if (item.Parent == null)
            {
                await App.Navigator.NavigateToDashboard(item.Id.Value);
                return;
            }

            var context = await App.ViewModel.GetNavigationVM(null, item.Parent.Id, item.Id);
            // An item of the dashboard in view opens with the parameters that dashboard was opened with.
            if (App.ViewModel.WorkspaceContext is WorkspaceContextModel inView && inView.DashboardID == item.Parent.Id)
                context.Parameters = inView.Parameters;
            if (context.SelectedDashboardItem != null)
                await App.Navigator.NavigateToDashItem(context);
            else
                await App.Navigator.NavigateToDashboardContext(context);
        }
    }
}
