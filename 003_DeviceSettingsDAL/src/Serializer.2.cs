/*
 * Writes a device's parameters to a JSON file and reads them back, remembering for each device id
 * which store models were last saved or loaded. A successful write caches those models and appends
 * snapshots of the device and of each parameter to event streams named by their ids. A failed
 * write reports the exception and drops the cache entry. Reading caches the raw models and
 * translates each one into DeserializedParameterData bound to the requested device. HasBeenSaved
 * consults only this cache, and ResetSerializer empties it.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Messages.EventStore;
using DeviceSettings.Application;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Messages.Serializer;
using DeviceSettings.DAL.StoreModels;
using FunctionalProgramming;

namespace DeviceSettings.DAL;

internal sealed class Serializer : BaseReplyAgent<ISerializerMessage>
{
    private readonly IAgent<Exception> _errorHandler;
    /// <summary>
    /// Both Serialize and Deserialize fill this cache, so a device counts as saved after a
    /// successful load as well as after a write.
    /// </summary>
    private readonly Dictionary<Guid, FList<ParameterStoreModel>> _savedDeviceParameters;
    private readonly IEventStore _eventStore;
    private readonly IFileSystemService _fileSystemService;

    private readonly JsonSerializerOptions _options = new()
                                                     {
                                                         AllowTrailingCommas = true,
                                                         WriteIndented = true,
                                                         Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
                                                     };

    public Serializer(
        IAgent<Exception> errorHandler,
        IAgent<LogMessage> logAgent,
        IFileSystemService fileSystemService,
        IEventStore eventStore)
        : base(errorHandler: errorHandler, logAgent: logAgent)
    {
        _savedDeviceParameters = new Dictionary<Guid, FList<ParameterStoreModel>>();
        _errorHandler = errorHandler;
        _fileSystemService = fileSystemService;
        _eventStore = eventStore;
        RegisterAskHandler<HasBeenSaved, bool>(Handle);
        RegisterAskHandler<Deserialize, Result<FList<DeserializedParameterData>>>(Handle);
        RegisterHandler<Serialize>(Handle);
        RegisterHandler<ResetSerializer>(Handle);
    }

    private void Handle(ResetSerializer c)
    {
        _savedDeviceParameters.Clear();
    }

    /// <summary>
    /// Returns true only while the cache holds an entry for the device id; entries disappear on
    /// reset or after a failed write.
    /// </summary>
    private bool Handle(HasBeenSaved c) =>
        _savedDeviceParameters.GetValueOrDefault(c.DeviceUId)
                              .AsOption()
                              .Match(_ => true,
                                     () => false);

    private Task Handle(Serialize c) =>
        Prelude.TryCatch(async () =>
                         {
                             // Path.GetDirectoryName returns null for a root or null path, which
                             // turns the write into a failure before any file is touched.
                             var directory = Path.GetDirectoryName(c.FileName) ?? throw new InvalidOperationException();
                             _fileSystemService.CreateDirectoryIfNotExist(directory);

                             // The file is written with Constants.DeviceFileExtension in place of
                             // any extension in FileName, and FileMode.Create truncates an
                             // existing file.
                             await _fileSystemService.Execute(stream => JsonSerializer.SerializeAsync(stream,
                                                                  c.Parameters
                                                                   .Select(ParameterStoreModel.From),
                                                                  _options),
                                                              Path.ChangeExtension(c.FileName,
                                                                  Constants.DeviceFileExtension),
                                                              new FileStreamOptions
                                                              {
                                                                  Mode = FileMode.Create,
                                                                  Access = FileAccess.Write,
                                                                  Options = FileOptions.Asynchronous,
                                                              });
                         })
                        .Match(success: async _ =>
                               {
                                   // This runs only after the write has completed, and it caches
                                   // the same store models that went into the file.
                                   _savedDeviceParameters[c.Device.UniqueId] =
                                       c.Parameters.Select(ParameterStoreModel.From);
                                   await _eventStore.Send(new AppendSnapshotToStream(c.Device.UniqueId.ToString(),
                                                                  c.Device));
                                   await c.Parameters.ForEach(parameterSnapshot =>
                                              _eventStore.Send(new AppendSnapshotToStream(
                                                                   parameterSnapshot.UniqueId.ToString(),
                                                                   parameterSnapshot)));
                               },
                               failure: async ex =>
                               {
                                   // Removing the entry makes HasBeenSaved false even if an
                                   // earlier write or load for this device had succeeded.
                                   await _errorHandler.Send(ex);
                                   _savedDeviceParameters.Remove(c.Device.UniqueId);
                               });

    /// <summary>
    /// Opens FileName exactly as given, without changing its extension; exceptions thrown inside,
    /// including the one raised for a null JSON result, come back through the returned Result
    /// instead of propagating.
    /// </summary>
    private Task<Result<FList<DeserializedParameterData>>> Handle(Deserialize c) =>
        Prelude.TryCatch(() =>
            _fileSystemService.Execute(async stream =>
                {
                    // Rewinds the stream so that deserialization starts at the first byte,
                    // whatever position the stream had when it was handed over.
                    stream.Seek(0, SeekOrigin.Begin);
                    return (await JsonSerializer.DeserializeAsync<ParameterStoreModel[]>(stream, _options))
                          .AsOption()
                          .Match(parameters =>
                              {
                                  // The raw store models are cached before translation, so
                                  // HasBeenSaved becomes true for this device as soon as the file
                                  // has been parsed.
                                  _savedDeviceParameters[c.DeviceUId] = parameters.ToFList();
                                  return parameters.Select(p => Translator.From(p, c.DeviceUId)).ToFList();
                              },
                              () => throw new InvalidOperationException());
                },
                c.FileName,
                new FileStreamOptions
                {
                    Mode = FileMode.Open,
                    Access = FileAccess.Read,
                    Options = FileOptions.Asynchronous,
                }));
}
