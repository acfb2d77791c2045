/*
 * Receives editor commands for the plugin and hands each one to an application service, an
 * orchestrator or the presenter agent. Every handler is wrapped by HandleReturnAddressCommand, so
 * an exception becomes a SystemErrorResult on the command's return channel and the sender still
 * gets an answer. Create and open first parse the target component and all of its nested children
 * into a dictionary keyed by id, then pass a DeviceBuilder with a fresh device id to the service.
 * Build, verify, rollback and enable online mode each create a new orchestrator for the command
 * and start it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AgentModel;
using EditorModule.Messages;
using AgentModel.Contract;
using System.Collections.Frozen;
using DeviceSettings.Application;
using EditorModule.MessageSystem;
using DeviceSettings.Application.ApplicationLayer;
using FunctionalProgramming;
using DeviceSettings.Application.ApplicationLayer.BuildDeviceSaga;
using DeviceSettings.Application.ApplicationLayer.EnableOnlineModeOrchestrator;
using DeviceSettings.Application.ApplicationLayer.RollbackDeviceChangesSaga;
using DeviceSettings.Application.ApplicationLayer.VerifyDeviceSaga;
using DeviceSettings.Application.Messages.DevicePresenter;
using EditorModule.Messages.Commands;
using EditorModule.Messages.CommandResults;
using TargetParser;
using UniformResourceName;
using Component = TargetParser.Component;
using OnlineMode_DisableOnlineModeCommand = EditorModule.Messages.Commands.OnlineMode.DisableOnlineModeCommand;
using OnlineMode_DisableOnlineModeResult = EditorModule.Messages.CommandResults.OnlineMode.DisableOnlineModeResult;
using OnlineMode_EnableOnlineModeCommand = EditorModule.Messages.Commands.OnlineMode.EnableOnlineModeCommand;
using OnlineMode_EnableOnlineModeResult = EditorModule.Messages.CommandResults.OnlineMode.EnableOnlineModeResult;
using SaveComponentCommand = EditorModule.Messages.Commands.SaveComponentCommand;
using VerifyComponentCommand = EditorModule.Messages.Commands.VerifyComponentCommand;

namespace DeviceSettings.Infrastructure.Adapters;

public sealed class MessageAdapter : MessageConsumer
{
    private readonly IAddNewDeviceService _addNewDeviceService;
    private readonly IResetAllService _resetAllService;
    private readonly IBuildDeviceOrchestratorFactory _buildDeviceOrchestratorFactory;
    private readonly IOpenDeviceFromFileService _openDeviceFromFileService;
    private readonly ISaveDeviceService _saveDeviceService;
    private readonly IRollbackDeviceChangesOrchestratorFactory _rollbackDeviceChangesOrchestratorFactory;
    private readonly IVerifyDeviceOrchestratorFactory _verifyDeviceOrchestratorFactory;
    private readonly IEnableOnlineModeOrchestratorFactory _enableOnlineModeOrchestratorFactory;
    private readonly IAgent _presenterManager;
    private readonly ITargetParser _parser;

    public override Urn PluginUrn { get; } = Urn.FromNss(Constants.PluginName);

    /// <summary>
    /// The base class receives errorHandler.Send; the presenter manager is picked by the
    /// InjectAgent attribute rather than by type alone.
    /// </summary>
    public MessageAdapter(IAgent<Exception> errorHandler, 
        IAddNewDeviceService addNewDeviceService, 
        ITargetParser parser,
        IResetAllService resetAllService, 
        IBuildDeviceOrchestratorFactory buildDeviceOrchestratorFactory, 
        IOpenDeviceFromFileService openDeviceFromFileService, 
        ISaveDeviceService saveDeviceService, 
        IRollbackDeviceChangesOrchestratorFactory rollbackDeviceChangesOrchestratorFactory, 
        IVerifyDeviceOrchestratorFactory verifyDeviceOrchestratorFactory, 
        IEnableOnlineModeOrchestratorFactory enableOnlineModeOrchestratorFactory,
        [InjectAgent(InjectingAgentType.PresenterManager)] IAgent presenterManager) : base(errorHandler.Send)
    {
        _addNewDeviceService = addNewDeviceService;
        _parser = parser;
        _resetAllService = resetAllService;
        _buildDeviceOrchestratorFactory = buildDeviceOrchestratorFactory;
        _openDeviceFromFileService = openDeviceFromFileService;
        _saveDeviceService = saveDeviceService;
        _rollbackDeviceChangesOrchestratorFactory = rollbackDeviceChangesOrchestratorFactory;
        _verifyDeviceOrchestratorFactory = verifyDeviceOrchestratorFactory;
        _enableOnlineModeOrchestratorFactory = enableOnlineModeOrchestratorFactory;
        _presenterManager = presenterManager;
        
        // Each command type gets exactly one handler, chosen among the Handle overloads by the
        // type argument.
        RegisterCommandHandler<CreateComponentCommand>(
            HandleReturnAddressCommand<CreateComponentCommand>(Handle));
        
        RegisterCommandHandler<ResetCommand>(
            HandleReturnAddressCommand<ResetCommand>(Handle));
        
        RegisterCommandHandler<OpenComponentFromFileCommand>(
            HandleReturnAddressCommand<OpenComponentFromFileCommand>(Handle));
        
        RegisterCommandHandler<BuildComponentCommand>(
            HandleReturnAddressCommand<BuildComponentCommand>(Handle));
        
        RegisterCommandHandler<SaveComponentCommand>(
            HandleReturnAddressCommand<SaveComponentCommand>(Handle));
        
        RegisterCommandHandler<VerifyComponentCommand>(
            HandleReturnAddressCommand<VerifyComponentCommand>(Handle));
        
        RegisterCommandHandler<RollbackComponentChangesCommand>(
            HandleReturnAddressCommand<RollbackComponentChangesCommand>(Handle));

        RegisterCommandHandler<OnlineMode_EnableOnlineModeCommand>(
            HandleReturnAddressCommand<OnlineMode_EnableOnlineModeCommand>(Handle));

        RegisterCommandHandler<OnlineMode_DisableOnlineModeCommand>(
            HandleReturnAddressCommand<OnlineMode_DisableOnlineModeCommand>(Handle));
    }

    /// <summary>
    /// Example: an open command with two file names makes SingleOrDefault throw, and the caller
    /// receives a SystemErrorResult carrying that InvalidOperationException.
    /// </summary>
    private static Func<T, Task> HandleReturnAddressCommand<T>(Func<T, Task> handle) where T : ReturnAddressCommand
    {
        return message => Prelude.TryCatch(() => handle(message)).MatchError(
            ex => message.Header.ReturnChannel.Send(new SystemErrorResult(ex)).AsTask());
    }

    private Task Handle(SaveComponentCommand c) => _saveDeviceService.SaveDeviceBy(c.ComponentUId, c.Header.ReturnChannel);

    private Task Handle(OpenComponentFromFileCommand c)
    {
        // Exactly one file name is allowed; zero gives null and more than one makes
        // SingleOrDefault throw, so both end in InvalidOperationException.
        var fileName = c.FileNames.SingleOrDefault() ?? throw new InvalidOperationException();
        // For "pump.json" the device name becomes "pump".
        var name = Path.GetFileNameWithoutExtension(fileName) ?? throw new InvalidOperationException();

        var (component, components) = DeserializeComponent(
            c.TargetComponents.SingleOrDefault() ?? throw new InvalidOperationException());

        // The same new id goes to the builder and to OpenDevice so both refer to one device.
        var deviceUId = Guid.NewGuid();
        
        return _openDeviceFromFileService.Handle(new OpenDevice(
            new DeviceBuilder(component.Id, components, deviceUId,  c.ComponentUId, name, fileName, component.Name),
            components, 
            deviceUId, 
            c.ComponentUId,
            fileName,
            c.Header.ReturnChannel));
    }

    private Task Handle(ResetCommand command) => _resetAllService.ResetAll(command.Header.ReturnChannel);

    /// <summary>
    /// Exactly one target component is required, as in the open handler.
    /// </summary>
    private Task Handle(CreateComponentCommand command)
    {
        var targetComponent = command.TargetComponents.SingleOrDefault() ?? throw new InvalidOperationException();
        var (component, components) = DeserializeComponent(targetComponent);

        return _addNewDeviceService.Handle(new AddDevice(
            new DeviceBuilder(component.Id,
                components,
                Guid.NewGuid(), 
                command.ComponentUId,
                command.ComponentName,
                Path.Combine(command.ComponentPath, Constants.DeviceCatalogName, command.ComponentName),
                component.Name),
            components, 
            command.Header.ReturnChannel));
    }

    /// <summary>
    /// A new orchestrator is made for each command, and the returned task is the one from Start.
    /// </summary>
    private Task Handle(BuildComponentCommand command)
    {
        return _buildDeviceOrchestratorFactory
            .Create(new BuildDeviceContext(command.ComponentUId, command.Header.ReturnChannel))
            .Start();
    }
    
    private Task Handle(RollbackComponentChangesCommand c) => 
        _rollbackDeviceChangesOrchestratorFactory.Create(new RollbackDeviceChangesContext(c.ComponentUId, c.Header.ReturnChannel))
            .Start();

    private Task Handle(VerifyComponentCommand c) => 
        _verifyDeviceOrchestratorFactory
            .Create(new VerifyDeviceContext(c.ComponentUId, c.Header.ReturnChannel))
            .Start();

    private Task Handle(OnlineMode_EnableOnlineModeCommand c) =>
        _enableOnlineModeOrchestratorFactory
            .Create(new EnableOnlineModeContext(c.Header.ReturnChannel))
            .Start();

    /// <summary>
    /// The presenter is told first, and the result is sent only after that send completes.
    /// </summary>
    private Task Handle(OnlineMode_DisableOnlineModeCommand c)
    {
        return _presenterManager.Send(new DisableOnlineMode()).Then(() =>
        {
            return c.Header.ReturnChannel.Send(new OnlineMode_DisableOnlineModeResult());
        });
    }

    /// <summary>
    /// Descendants are parsed depth first and the root is appended last; DistinctBy keeps the first
    /// component seen for each id. Example: root A with children B (whose child is C) and C parses
    /// as B, C, C, A, giving the keys B, C and A, with C taken from under B.
    /// </summary>
    private (Component component, FrozenDictionary<string, Component> components) DeserializeComponent(TargetComponent targetComponent)
    {
        var component = _parser.ParseComponent(targetComponent.Content);

        var components = ParseDescendants(targetComponent.Children).Append(component)
            .DistinctBy(component => component.Id)
            .ToFrozenDictionary(component => component.Id);

        return (component, components);
        
        // Yields each child before that child's own descendants, recursing through every level.
        IEnumerable<Component> ParseDescendants(IEnumerable<TargetComponent> components)
        {
            foreach (var inner in components)
            {
                yield return _parser.ParseComponent(inner.Content);
                
                foreach (var component in ParseDescendants(inner.Children))
                    yield return component;
            }
        }
    }
}
