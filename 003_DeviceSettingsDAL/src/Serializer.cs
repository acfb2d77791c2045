/*
 * Stores a device's parameter snapshots as indented JSON files and loads them back, working as a
 * message-driven agent. Serialize turns snapshots into store models and writes them through the
 * file-system service. It then records them for the device and appends the device snapshot and
 * each parameter snapshot to the event store. Deserialize reads a file and turns the models back
 * into parameter data for the requested device. Both paths fill the per-device dictionary that
 * HasBeenSaved reads, and ResetSerializer clears it.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using DeviceSettings.Application;
using DeviceSettings.Application.BoundaryObjects;
using DeviceSettings.Application.Messages.Serializer;
using DeviceSettings.DAL.StoreModels;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using AgentModel.Messages.EventStore;
using static FunctionalProgramming.Prelude;
using FunctionalProgramming;
using System.Collections.Frozen;

namespace DeviceSettings.DAL;

sealed class Serializer : BaseReplyAgent<ISerializerMessage>
{
  private readonly IAgent<Exception> _errorHandler;
  /// <summary>
  /// Parameters last written or read for each device UId. HasBeenSaved compares with them, and a
  /// failed save removes the key.
  /// </summary>
  private readonly Dictionary<Guid, FList<ParameterStoreModel>> _savedDeviceParameters;
  private readonly IEventStore _eventStore;
  private readonly IFileSystemService _fileSystemService;

  /// <summary>
  /// The FList converter factory lets FList-typed properties be read and written. Allowing every
  /// Unicode range keeps non-ASCII descriptions readable instead of escaped.
  /// </summary>
  private readonly JsonSerializerOptions _options = new()
  {
    Converters = { new FListJsonConverterFactory() },
    AllowTrailingCommas = true,
    WriteIndented = true,
    Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
  };

  public Serializer(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent, IFileSystemService fileSystemService,
    IEventStore eventStore)
    : base(errorHandler, logAgent)
  {
    _savedDeviceParameters = new();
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
  /// True only when the given parameters, as store models, are the ones last written or read for
  /// the device, in any order.
  /// </summary>
  private bool Handle(HasBeenSaved c)
  {
    return _savedDeviceParameters
      .GetValueOrDefault(c.DeviceUId)
      .AsOption()
      .Match(saved => ToJson(saved).SequenceEqual(ToJson(c.Parameters.Select(Translator.From))), () => false);
  }

  private IEnumerable<string> ToJson(IEnumerable<ParameterStoreModel> parameters)
    => parameters.Select(parameter => JsonSerializer.Serialize(parameter, _options)).Order();

  private Task Handle(Serialize c)
    => TryCatch(async () =>
      {
        // A root path yields null here, which sends the save into the failure branch before any
        // file is opened.
        var directoryName = Path.GetDirectoryName(c.FileName) ?? throw new InvalidOperationException();
        _fileSystemService.CreateDirectoryIfNotExist(directoryName);
        await _fileSystemService.Execute(
          async (Stream stream) => await JsonSerializer.SerializeAsync(
            stream,
            c.Parameters.Select(Translator.From),
            _options),
          Path.ChangeExtension(c.FileName, Constants.DeviceFileExtension),
          new FileStreamOptions()
          {
            Mode = FileMode.Create, Access = FileAccess.Write, Options = FileOptions.Asynchronous
          });
      })
      .Match(
        async _ =>
        {
          // This runs only after the file write has completed, so the session record matches what
          // is on disk.
          _savedDeviceParameters[c.Device.UniqueId] =
            c.Parameters.Select(Translator.From);

          await _eventStore.Send(new AppendSnapshotToStream(c.Device.UniqueId.ToString(), c.Device));

          await c.Parameters.ForEach(async parameterSnapshot =>
            await _eventStore.Send(
              new AppendSnapshotToStream(parameterSnapshot.UniqueId.ToString(), parameterSnapshot))
          );
        },
        async ex =>
        {
          await _errorHandler.Send(ex);
          // Removing the entry makes HasBeenSaved answer false after a failed save, even if an
          // earlier save for the device succeeded.
          _savedDeviceParameters.Remove(c.Device.UniqueId);
        });

  private Task<Result<FList<DeserializedParameterData>>> Handle(Deserialize c)
    => TryCatch(() => _fileSystemService.Execute(async (Stream stream) =>
      {
        stream.Seek(0, SeekOrigin.Begin);
        return (await JsonSerializer.DeserializeAsync<ParameterStoreModel[]>(stream, _options))
          .AsOption()
          .Match(
            storeModels =>
            {
              // The raw store models are recorded before translation, so a device loaded from a
              // file also counts as saved.
              _savedDeviceParameters[c.DeviceUId] = storeModels.ToFList();
              return storeModels.Select(storeModel => Translator.From(storeModel, c.DeviceUId)).ToFList();
            },
            () => throw new InvalidOperationException());
      },
      c.FileName,
      new FileStreamOptions() { Mode = FileMode.Open, Access = FileAccess.Read, Options = FileOptions.Asynchronous }));
}
