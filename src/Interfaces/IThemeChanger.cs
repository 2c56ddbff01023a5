namespace Beltetro.Interfaces
{
    /// <summary>
    /// Switches the app between its light and dark look.
    /// </summary>
    public interface IThemeChanger
    {
        void SetLightTheme();
        void SetDarkTheme();

        /// <summary>
        /// "light" or "dark".
        /// </summary>
        string GetThemeName();
    }
}
