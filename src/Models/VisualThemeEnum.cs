namespace Beltetro.Models
{
    /// <summary>
    /// The look the user picks; None keeps the platform's own theme.
    /// </summary>
    public enum VisualThemeEnum
    {
        None,
        Light,
        Dark
    }
}
