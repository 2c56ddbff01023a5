using System.Threading.Tasks;

namespace Beltetro.Common.Commands
{
    /// <summary>
    /// Shows the side (home) menu of the main screen; does nothing while the main screen is not
    /// shown (signed out).
    /// </summary>
    public class ShowHomeMenuCommand : NavigationCommand
    {
        protected override Task ExecuteAsync(object parameter)
        {
            if (MainScreenShown)
                App.MasterDetailPage.IsPresented = true;
            return Task.CompletedTask;
        }
    }
}
