using System.Threading.Tasks;
using Beltetro.Pages;

namespace Beltetro.Common.Commands
{
    /// <summary>
    /// Opens the workspace list in the detail area.
    /// </summary>
    public class OpenWorkspaceSelectorCommand : NavigationCommand
    {
        protected override async Task ExecuteAsync(object parameter)
        {
            await App.Navigator.NavigateDetailToPage(new WorkspaceSelectorPage(), false);
        }
    }
}
