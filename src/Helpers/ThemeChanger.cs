using Beltetro.Helpers;
using Beltetro.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(ThemeChanger))]

namespace Beltetro.Helpers
{
    /// <summary>
    /// Switches the app's theme through the user theme of the application, which the views'
    /// theme-dependent values follow.
    /// </summary>
    public class ThemeChanger : IThemeChanger
    {
        public void SetLightTheme()
        {
            Application.Current.UserAppTheme = OSAppTheme.Light;
        }

        public void SetDarkTheme()
        {
            Application.Current.UserAppTheme = OSAppTheme.Dark;
        }

        public string GetThemeName()
        {
            return Application.Current.RequestedTheme == OSAppTheme.Dark ? "dark" : "light";
        }
    }
}
