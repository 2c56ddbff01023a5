// Stand-in for the Rg.Plugins.Popup navigation service: popups are pushed as modal pages on
// Application.Current.MainPage.Navigation and popped from there.
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        Task PushAsync(PopupPage page);

        Task PopAsync();
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new ModalPopupNavigation();

        private class ModalPopupNavigation : IPopupNavigation
        {
            private static INavigation Navigation => Application.Current.MainPage.Navigation;

            public async Task PushAsync(PopupPage page)
            {
                await page.AppearingAnimationBegin();
                await Navigation.PushModalAsync(page);
                await page.AppearingAnimationEnd();
            }

            public async Task PopAsync()
            {
                // Popups here sit on MainPage's modal stack, so only a popup that is the topmost
                // modal page is found. The library keeps popups in its own PopupStack, apart from
                // ModalStack.
                var page = Navigation.ModalStack.LastOrDefault() as PopupPage;
                if (page == null)
                    throw new InvalidOperationException("No popup page is open.");

                await page.DisappearingAnimationBegin();
                await Navigation.PopModalAsync();
                await page.DisappearingAnimationEnd();
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        /// <summary>Closes the top popup, whichever page's Navigation it is called on.</summary>
        public static Task PopPopupAsync(this INavigation sender)
        {
            return Services.PopupNavigation.Instance.PopAsync();
        }
    }
}
