/*
 * Declares directory creation and two Stream callbacks for a file name and FileStreamOptions, one
 * of which returns a result.
 */
namespace DeviceSettings.Application;

public interface IFileSystemService
{
    void CreateDirectoryIfNotExist(string directory);

    Task Execute(Func<Stream, Task> func, string fileName, FileStreamOptions options);

    Task<TResult> Execute<TResult>(Func<Stream, Task<TResult>> action, string fileName, FileStreamOptions options);
}
