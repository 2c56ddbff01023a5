using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Beltetro.Common.Commands
{
    /// <summary>
    /// Base of the app's navigation commands: always executable; runs the navigation and shows a
    /// failure as an alert instead of letting it escape.
    /// </summary>
    public abstract class NavigationCommand : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public async void Execute(object parameter)
        {
            try
            {
                await ExecuteAsync(parameter);
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error on navigation", ex.Message, "OK");
            }
        }

        protected abstract Task ExecuteAsync(object parameter);

        /// <summary>
        /// True while the signed-in main screen (menu and detail) is shown.
        /// </summary>
        public static bool MainScreenShown
        {
            get { return App.Navigator != null && Application.Current.MainPage == App.MasterDetailPage; }
        }
    }
}
