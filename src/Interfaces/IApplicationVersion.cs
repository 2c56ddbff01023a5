/*
 * Declares a single call that returns the application's version as a string.
 */
namespace Beltetro.Interfaces
{
    public interface IApplicationVersion
    {
        string GetVersionAsString();
    }
}
