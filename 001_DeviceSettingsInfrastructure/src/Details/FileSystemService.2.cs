/*
 * Opens file streams with caller-chosen FileStreamOptions and hands each stream to a caller's
 * async delegate, and creates directories on request.
 */
using DeviceSettings.Application;

using FunctionalProgramming;

namespace DeviceSettings.Infrastructure.Details;

internal class FileSystemService : IFileSystemService
{
    public Task Execute(Func<Stream, Task> func, string fileName, FileStreamOptions options) =>
        new FileStream(fileName, options).UsingAsync(fileStream => func(fileStream));

    public void CreateDirectoryIfNotExist(string directory)
    {
        // Directory.CreateDirectory also builds any missing parent folders along the path.
        if (Directory.Exists(directory) == false)
        {
            Directory.CreateDirectory(directory);
        }
    }

    /// <summary>
    /// The awaited result is returned only after the finally block has disposed the stream, and
    /// disposal also runs when the action throws.
    /// </summary>
    public async Task<TResult> Execute<TResult>(Func<Stream, Task<TResult>> action, string fileName, FileStreamOptions options)
    {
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
