/*
 * Declares changing a project component's configuration group to a new configuration id, with the
 * device editor presenter agent passed along. The new configuration id comes first and the group
 * id second, so swapping these two strings still compiles.
 */
using AgentModel.Contract;
using AgentModel.Messages.EventStore;
using DeviceSettings.Application.Domain;
using DeviceSettings.Application.Messages.DevicePresenter;
using DeviceSettings.Application.Messages.Repositories;
using System.Diagnostics.CodeAnalysis;

namespace DeviceSettings.Application.ApplicationLayer;

public interface IChangeConfigurationService
{
    [SuppressMessage("Style", "VSTHRD200:Используйте суффикс \"Async\" для имен асинхронных методов", Justification = "Данный метод непосредственно реализует интерфейсный контракт")]
    Task ChangeConfigurationBy(string newConfigurationId, string configurationGroupId, Guid projectComponentUId, IAgent<IDeviceEditorPresenterMessage> presenter);
}
