/*
 * The plug-in's composition root: binds every class the plug-in injects, each once for the whole
 * plug-in. The host binds its own services (error handler and log agents, event store, event
 * handler, target parser, language server gateway) and loads this module on the UI thread, because
 * the presenter manager takes its scheduler from the current synchronization context.
 */
using AgentModel;
using AgentModel.Contract;
using Avalonia.Controls.Templates;
using DeviceSettings.Application;
using DeviceSettings.Application.ApplicationLayer;
using DeviceSettings.Application.ApplicationLayer.BuildDeviceSaga;
using DeviceSettings.Application.ApplicationLayer.ChangeConfigurationSaga;
using DeviceSettings.Application.ApplicationLayer.ChangeModeSaga;
using DeviceSettings.Application.ApplicationLayer.ChangeParameterPropertySaga;
using DeviceSettings.Application.ApplicationLayer.EnableOnlineModeOrchestrator;
using DeviceSettings.Application.ApplicationLayer.InitializeEditorSaga;
using DeviceSettings.Application.ApplicationLayer.RollbackDeviceChangesSaga;
using DeviceSettings.Application.ApplicationLayer.VerifyDeviceSaga;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using DeviceSettings.Application.Messages;
using DeviceSettings.Application.Messages.Serializer;
using DeviceSettings.DAL;
using DeviceSettings.Infrastructure.Adapters;
using DeviceSettings.Infrastructure.Details;
using DeviceSettings.Infrastructure.Details.Views;
using EditorModule.MessageSystem;
using Ninject.Modules;

namespace DeviceSettings.Infrastructure;

/// <summary>
/// Load only registers bindings. Ninject builds each implementation on first resolve, so a
/// constructor dependency missing from both this module and the host fails at that resolve, not
/// while this method runs.
/// </summary>
public sealed class DeviceSettingsModule : NinjectModule
{
    public override void Load()
    {
        // Naming two service types in one Bind call makes one binding, so with singleton scope
        // MessageConsumer and MessageAdapter resolve to the same instance and share its state.
        Bind<MessageConsumer, MessageAdapter>().To<MessageAdapter>().InSingletonScope();
        Bind<IDocumentFactoryV2>().To<DeviceDocumentFactory>().InSingletonScope();
        Bind<IDataTemplate>().To<ViewLocator>().InSingletonScope();
        // IAgent and IReplyAgent share one presenter-manager instance. The metadata key is
        // InjectAgentAttribute's full name and its value is PresenterManager, so a request
        // constrained on that key and value picks this binding.
        Bind<IAgent, IReplyAgent>().To<DeviceEditorPresenterManager>().InSingletonScope()
            .WithMetadata(typeof(InjectAgentAttribute).FullName, InjectingAgentType.PresenterManager);
        // The gateway adapter is reachable only through the typed agent interface, so a consumer
        // must ask for IAgent<ILanguageServerGatewayAdapterMessage>, not plain IAgent.
        Bind<IAgent<ILanguageServerGatewayAdapterMessage>>().To<LanguageServerGatewayAdapter>().InSingletonScope();
        Bind<IFileSystemService>().To<FileSystemService>().InSingletonScope();

        Bind<IOpenDeviceInEditorService>().To<OpenDeviceInEditorService>().InSingletonScope();
        Bind<IAddNewDeviceService>().To<AddNewDeviceService>().InSingletonScope();
        Bind<IOpenDeviceFromFileService>().To<OpenDeviceFromFileService>().InSingletonScope();
        Bind<ISaveDeviceService>().To<SaveDeviceService>().InSingletonScope();
        Bind<IResetAllService>().To<ResetAllService>().InSingletonScope();
        Bind<IChangeParameterExpandingService>().To<ChangeParameterExpandingService>().InSingletonScope();
        // DomainHandlers has no fields and builds a new DomainEventHandler on every
        // RegisterTransactionalHandler call, so one shared instance serves every service.
        Bind<IDomainHandlers>().To<DomainHandlers>().InSingletonScope();

        Bind<IBuildDeviceOrchestratorFactory>().To<BuildDeviceOrchestratorFactory>().InSingletonScope();
        Bind<IChangeConfigurationOrchestratorFactory>().To<ChangeConfigurationOrchestratorFactory>().InSingletonScope();
        Bind<IChangeModeOrchestratorFactory>().To<ChangeModeOrchestratorFactory>().InSingletonScope();
        Bind<IChangeParameterPropertyOrchestratorFactory>().To<ChangeParameterPropertyOrchestratorFactory>().InSingletonScope();
        Bind<IEnableOnlineModeOrchestratorFactory>().To<EnableOnlineModeOrchestratorFactory>().InSingletonScope();
        Bind<IInitializeEditorOrchestratorFactory>().To<InitializeEditorOrchestratorFactory>().InSingletonScope();
        Bind<IRollbackDeviceChangesOrchestratorFactory>().To<RollbackDeviceChangesOrchestratorFactory>().InSingletonScope();
        Bind<IVerifyDeviceOrchestratorFactory>().To<VerifyDeviceOrchestratorFactory>().InSingletonScope();

        // Both typed serializer interfaces resolve to one Serializer, so a Send and an Ask go
        // through the same agent's single mailbox.
        Bind<IAgent<ISerializerMessage>, IReplyAgent<ISerializerMessage>>().To<Serializer>().InSingletonScope();
        // IRepositoryAgent adds nothing to IReplyAgent, and its type argument only tells the two
        // bindings apart. Device and BaseParameter each get their own repository agent, and
        // ResetAll sends ResetRepository to both.
        Bind<IRepositoryAgent<Device>>().To<DeviceRepository>().InSingletonScope();
        Bind<IRepositoryAgent<BaseParameter>>().To<ParameterRepository>().InSingletonScope();
    }
}
