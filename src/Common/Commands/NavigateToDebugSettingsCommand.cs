using System.Threading.Tasks;
using Beltetro.Pages;
using Xamarin.Forms;

namespace Beltetro.Common.Commands
{
    /// <summary>
    /// Opens the client debug page: in the detail area when signed in, otherwise over the
    /// sign-in tabs.
    /// </summary>
    public class NavigateToDebugSettingsCommand : NavigationCommand
    {
        protected override async Task ExecuteAsync(object parameter)
        {
            if (MainScreenShown)
                await App.Navigator.NavigateDetailToPage(new ObririoClientDebugPage(), false);
            else
                await Application.Current.MainPage.Navigation.PushModalAsync(new NavigationPage(new ObririoClientDebugPage()));
        }
    }
}
