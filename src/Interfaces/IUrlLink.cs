namespace Beltetro.Interfaces
{
    /// <summary>
    /// A view model that carries the address a web view page shows.
    /// </summary>
    public interface IUrlLink
    {
        string Link { get; set; }
    }
}
