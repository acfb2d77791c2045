using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations.Saga;
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using DeviceSettings.Application.Messages;
using EditorModule.Messages;
using EditorModule.MessageSystem;

namespace DeviceSettings.Application.ApplicationLayer.ChangeParameterPropertySaga;

/// <summary>
/// Фабрика создания экземпляра <see cref="ChangeParameterPropertyOrchestrator"/>.<br />
/// Содержит все зависимости, необходимые оркестратору, и передаёт их при создании.<br />
/// Реализует интерфейс <see cref="IOrchestratorFactory{TContext}"/>, где TContext — контекст выполнения команды по изменению свойства параметра.<br /><br />
/// Является специфическим элементом слоя использования, выполняющего фабричные функции для создания экземпляров оркестратора.
/// </summary>
/// <param name="errorHandler">Элемент системы обработки ошибок.</param>
/// <param name="logAgent">Элемент системы логгирования.</param>
/// <param name="parameterRepository">Элемент системы, моделирующий репозиторий параметров устройств.</param>
/// <param name="deviceRepository">Элемент системы, моделирующий репозиторий устройств.</param>
/// <param name="lspGatewayAdapter">Адаптер к gateway LSP-сервера.</param>
/// <param name="eventHandler">Обработчик событий.</param>
/// <param name="domainHandlers">Доменные обработчики.</param>
internal sealed class ChangeParameterPropertyOrchestratorFactory(
    IAgent<Exception> errorHandler,
    IAgent<LogMessage> logAgent,
    IRepositoryAgent<BaseParameter> parameterRepository,
    IRepositoryAgent<Device> deviceRepository,
    IAgent<ILanguageServerGatewayAdapterMessage> lspGatewayAdapter,
    IEventHandler eventHandler,
    IDomainHandlers domainHandlers
) : IChangeParameterPropertyOrchestratorFactory
{
    /// <inheritdoc />
    public IOrchestrator Create(ChangeParameterPropertyContext context) =>
        new ChangeParameterPropertyOrchestrator(
            errorHandler,
            logAgent,
            parameterRepository,
            lspGatewayAdapter,
            deviceRepository,
            eventHandler,
            domainHandlers,
            context
        );
}
