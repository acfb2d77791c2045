/*
 * Filesystem contract: create a directory when it is absent, and run a callback on a stream opened
 * for a named file, optionally returning a result.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace DeviceSettings.Application;

public interface IFileSystemService
{
    void CreateDirectoryIfNotExist(string directory);

    Task Execute(Func<Stream, Task> func, string fileName, FileStreamOptions options);
    
    Task<TResult> Execute<TResult>(Func<Stream, Task<TResult>> action, string fileName, FileStreamOptions options);
}
