using System.Threading.Tasks;
using Beltetro.Pages;
using Xamarin.Forms;

namespace Beltetro.Common.Commands
{
    /// <summary>
    /// Opens the settings tabs: in the detail area when signed in; otherwise returns to the
    /// sign-in tabs (closing a page shown over them).
    /// </summary>
    public class NavigateToSettingsCommand : NavigationCommand
    {
        protected override async Task ExecuteAsync(object parameter)
        {
            if (MainScreenShown)
            {
                await App.Navigator.NavigateDetailToPage(new SettingsTabsPage(), false);
            }
            else if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
            {
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            else if (!(Application.Current.MainPage is SettingsTabsPage))
            {
                Application.Current.MainPage = App.InitSettingsPage;
            }
        }
    }
}
