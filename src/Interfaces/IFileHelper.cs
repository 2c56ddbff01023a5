namespace Beltetro.Interfaces
{
    /// <summary>
    /// Gives the platform's path for a file in the app's local data folder.
    /// </summary>
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);
    }
}
