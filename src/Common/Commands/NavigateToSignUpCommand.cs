using System.Threading.Tasks;
using Beltetro.Pages;
using Xamarin.Forms;

namespace Beltetro.Common.Commands
{
    /// <summary>
    /// Opens the sign-up page: in the detail area when signed in, otherwise in place of the
    /// sign-in tabs (its "Sign In" brings them back).
    /// </summary>
    public class NavigateToSignUpCommand : NavigationCommand
    {
        protected override async Task ExecuteAsync(object parameter)
        {
            if (MainScreenShown)
                await App.Navigator.NavigateDetailToPage(new SignUpPage(), false);
            else
                Application.Current.MainPage = new SignUpPage();
        }
    }
}
