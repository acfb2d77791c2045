/*
 * Opens a file stream with the caller's options and passes it to an async delegate; a helper
 * creates a directory only when it is absent.
 */
using FunctionalProgramming;
using DeviceSettings.Application;

namespace DeviceSettings.Infrastructure.Details;

internal class FileSystemService : IFileSystemService
{
    public Task Execute(Func<Stream, Task> func, string fileName, FileStreamOptions options)
    {
        return new FileStream(fileName,options)
            .UsingAsync(fileStream => func(fileStream));
    }

    public void CreateDirectoryIfNotExist(string directory)
    {
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
    }

    /// <summary>
    /// Disposal in finally closes the stream even when the delegate throws, so the delegate must
    /// finish using it before its task completes.
    /// </summary>
    public async Task<TResult> Execute<TResult>(Func<Stream, Task<TResult>> action, string fileName, FileStreamOptions options)
    {
        // If opening fails, the exception is raised before the try, so there is nothing to
        // dispose.
        var fileStream = new FileStream(fileName, options);

        try
        {
            return await action(fileStream);
        }
        finally
        {
            if (fileStream != null)
            {
                await fileStream.DisposeAsync();
            }
        }
    }
}
