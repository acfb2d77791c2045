using AgentModel;
using DeviceSettings.Application.DependencyInjection;
using DeviceSettings.Application.Messages.PresenterManager;

namespace DeviceSettings.Application;

/// <summary>
/// Chooses which agent is injected into an attributed parameter.
/// </summary>
public enum InjectingAgentType
{
    /// <summary>
    /// Агент, обрабатывающий сообщения, связанные с инициализацией агентов на основе типа редактируемого устройства
    /// </summary>
    PresenterManager
}
