/*
 * Receives editor command messages and hands each kind to a device-settings application service,
 * replying through the command header's return channel. The constructor stores the services and
 * creates a registrator named after the plugin. It registers two catch-all handlers with the base
 * consumer, both forwarding to that registrator, and then one typed handler per command kind.
 * Commands carrying a component tree are first parsed into a root component plus a frozen id-keyed
 * dictionary of every component. That result is then wrapped in an AddDevice or OpenDevice
 * request.
 */
using System.Collections.Frozen;
using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using DeviceSettings.Application;
using DeviceSettings.Application.ApplicationLayer;
using EditorModule.MessageSystem;
using EditorModule.Messages;
using EditorModule.Messages.CommandResults;
using EditorModule.Messages.Commands;
using EditorModule.Messages.Commands.OnlineMode;
using FunctionalProgramming;
using TargetParser;
using UniformResourceName;

namespace DeviceSettings.Infrastructure.Adapters;

public sealed class MessageAdapter : MessageConsumer
{
    private readonly IAddNewDeviceService _addNewDeviceService;
    private readonly IResetAllService _resetAllService;
    private readonly ITargetParser _parser;
    private readonly IBuildDeviceSettingsService _buildDeviceSettingsService;
    private readonly IOpenDeviceFromFileService _openDeviceFromFileService;
    private readonly ISaveDeviceService _saveDeviceService;
    private readonly IRollbackDeviceChangesService _rollbackDeviceChangesService;

    public MessageAdapter(
        IAgent<Exception> errorHandler,
        IAddNewDeviceService addNewDeviceService,
        ITargetParser parser,
        IResetAllService resetAllService,
        IBuildDeviceSettingsService buildDeviceSettingsService,
        IOpenDeviceFromFileService openDeviceFromFileService,
        ISaveDeviceService saveDeviceService,
        IRollbackDeviceChangesService rollbackDeviceChangesService
        ) : base(errorHandler.Send)
    {
        _addNewDeviceService = addNewDeviceService;
        _parser = parser;
        _resetAllService = resetAllService;
        _buildDeviceSettingsService = buildDeviceSettingsService;
        _openDeviceFromFileService = openDeviceFromFileService;
        _saveDeviceService = saveDeviceService;
        _rollbackDeviceChangesService = rollbackDeviceChangesService;

        // The registrator is created before any handler is registered because the lambdas below
        // capture it and dispatch every incoming command through it.
        var commandRegistrator = new MessageRegistrator(Constants.PluginName);
        // For commands with a return address, a failure raised while the registrator handles the
        // command is caught and sent back to the sender as a SystemErrorResult instead of escaping
        // the handler.
        RegisterCommandHandler(async (ReturnAddressCommand c) =>
            await Prelude.TryCatch(() => commandRegistrator.Handle(c))
                .MatchError(ex => c.Header.ReturnChannel.Send(new SystemErrorResult(ex)).AsTask()));
        // Plain commands go through the same registrator but without the TryCatch wrapper, so
        // failures here are not reported back on a return channel.
        RegisterCommandHandler(async (Command c) => await commandRegistrator.Handle(c));
        commandRegistrator.RegisterHandler<CreateComponentCommand>(Handle);
        commandRegistrator.RegisterHandler<ResetCommand>(Handle);
        commandRegistrator.RegisterHandler<OpenComponentFromFileCommand>(Handle);
        commandRegistrator.RegisterHandler<BuildComponentCommand>(Handle);
        commandRegistrator.RegisterHandler<SaveComponentCommand>(Handle);
        commandRegistrator.RegisterHandler<DisableOnlineModeCommand>(Handle);
        commandRegistrator.RegisterHandler<VerifyComponentCommand>(Handle);
        commandRegistrator.RegisterHandler<RollbackComponentChangesCommand>(Handle);
    }

    public override Urn PluginUrn { get; } = Urn.FromNss(Constants.PluginName);

    private Task Handle(SaveComponentCommand c) =>
        _saveDeviceService.SaveDeviceBy(c.ComponentUId, c.Header.ReturnChannel);
    
    private Task Handle(OpenComponentFromFileCommand c)
    {
        // SingleOrDefault throws InvalidOperationException for two or more names and yields null
        // for none, which the coalesce turns into the same exception, so exactly one file is
        // required; for "dir/Pump.dev" the component name becomes "Pump".
        var fileName = c.FileNames.SingleOrDefault() ?? throw new InvalidOperationException();
        var componentName = Path.GetFileNameWithoutExtension(fileName) ?? throw new InvalidOperationException();
        var (rootComponent, allComponents) =
            DeserializeComponent(c.TargetComponents.SingleOrDefault() ?? throw new InvalidOperationException());
        // One generated id is passed both to the builder and to the request so both describe the
        // same new device.
        var deviceId = Guid.NewGuid();
        return _openDeviceFromFileService.Handle(new OpenDevice(
            new DeviceBuilder(
                rootComponent.Id,
                allComponents,
                deviceId,
                c.ComponentUId,
                componentName,
                fileName,
                rootComponent.Name),
            allComponents,
            deviceId,
            c.ComponentUId,
            fileName,
            c.Header.ReturnChannel));
    }

    private Task Handle(ResetCommand command) => _resetAllService.ResetAll(command.Header.ReturnChannel);

    private Task Handle(CreateComponentCommand command)
    {
        // Exactly one root target component is accepted; zero or several raise
        // InvalidOperationException.
        var rootTargetComponent =
            command.TargetComponents.SingleOrDefault() ?? throw new InvalidOperationException();

        var (rootComponent, allComponents) = DeserializeComponent(rootTargetComponent);
        // The device file path is built as ComponentPath, then the device catalog folder, then
        // ComponentName.
        return _addNewDeviceService.Handle(new AddDevice(new DeviceBuilder(
            rootComponent.Id,
            allComponents,
            Guid.NewGuid(),
            command.ComponentUId,
            command.ComponentName,
            Path.Combine(command.ComponentPath, Constants.DeviceCatalogName, command.ComponentName),
            rootComponent.Name),
            allComponents,
            command.Header.ReturnChannel));
    }

    /// <summary>
    /// The whole header is passed on, not only the return channel.
    /// </summary>
    private Task Handle(BuildComponentCommand command) =>
        _buildDeviceSettingsService.Build(command.ComponentUId, command.Header);

    /// <summary>
    /// Online mode has no state here, so disabling it only reports success.
    /// </summary>
    private static async Task Handle(DisableOnlineModeCommand c) =>
        await c.Header.ReturnChannel.Send(new EditorModule.Messages.CommandResults.OnlineMode.DisableOnlineModeResult());

    /// <summary>
    /// No return channel is passed, so this handler sends no reply of its own.
    /// </summary>
    private Task Handle(RollbackComponentChangesCommand c) => _rollbackDeviceChangesService.RollbackDeviceChangesBy(c.ComponentUId);


    /// <summary>
    /// Verification always replies with success without inspecting the component.
    /// </summary>
    private static async Task Handle(VerifyComponentCommand c) => await c.Header.ReturnChannel.Send(SuccessfulResult.Instance);

    /// <summary>
    /// The root is parsed, then all descendants depth-first, with the root appended last;
    /// DistinctBy keeps the first item per id, so a descendant sharing the root's id wins the
    /// dictionary slot, and ToFrozenDictionary never sees a duplicate key.
    /// </summary>
    private (Component rootComponent, FrozenDictionary<string, Component> allComponents) DeserializeComponent(
        TargetComponent targetComponent)
    {
        var component = _parser.ParseComponent(targetComponent.Content);
        var dict = ParseChildren(targetComponent.Children)
            .Append(component)
            .DistinctBy(component => component.Id)
            .ToFrozenDictionary(component => component.Id);
        return (component, dict);
    }

    /// <summary>
    /// Lazily walks the tree pre-order: each child is yielded before its own descendants, recursing
    /// through nested iterators.
    /// </summary>
    private IEnumerable<Component> ParseChildren(IEnumerable<TargetComponent> components)
    {
        foreach (var inner in components)
        {
            yield return _parser.ParseComponent(inner.Content);
            foreach (var descendant in ParseChildren(inner.Children)){
                yield return descendant;
            }
        }
    }
}
