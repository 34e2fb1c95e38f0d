/*
 * Exposes the application title, the data folder and the authorization file path.
 */
namespace ElbeBex.Core
{
    public interface IAppInfo
    {
        string AppTitle { get; }
        string AppDataFolder { get; }
        string AuthFilePath { get; }
    }
}
