namespace Beltetro.Interfaces
{
    /// <summary>
    /// A page that releases its view model and handlers once it is removed from the navigation
    /// history.
    /// </summary>
    public interface ICleanable
    {
        void CleanUp();
    }
}
