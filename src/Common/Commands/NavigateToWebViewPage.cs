using System.Threading.Tasks;
using Beltetro.Interfaces;
using Beltetro.Pages;

namespace Beltetro.Common.Commands
{
    /// <summary>
    /// Opens the Link of the IUrlLink parameter: in the web view page, or in the browser when the
    /// OpenWebDirectlyInBrowser setting is on.
    /// </summary>
    public class NavigateToWebViewPage : NavigationCommand
    {
        /// <summary>
        /// Keep the page in the history whatever the history setting says.
        /// </summary>
        public bool ShowModal { get; set; }

        protected override async Task ExecuteAsync(object parameter)
        {
            if (!(parameter is IUrlLink link))
                return;

            if (App.ViewModel.CurrentSettings.OpenWebDirectlyInBrowser)
                await ActionExecutor.OpenValueWithProtocol("url", link.Link);
            else
                await App.Navigator.NavigateDetailToPage(new WebViewPage { NavVM = link }, ShowModal);
        }
    }
}
