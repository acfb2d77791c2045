/*
 * Declares two edits for one parameter, identified by its UId: replacing its value and replacing
 * its description. Each edit takes a string and the device editor presenter agent.
 * RollbackDeviceChangesService compares the same two properties against the last saved snapshot
 * and restores them.
 */
using AgentModel.Contract;
using AgentModel.Messages.EventStore;
using DeviceSettings.Application.Domain;
using DeviceSettings.Application.Messages.DevicePresenter;
using DeviceSettings.Application.Messages.Extensions;
using DeviceSettings.Application.Messages.Repositories;
using FunctionalProgramming;
using System.Diagnostics.CodeAnalysis;

namespace DeviceSettings.Application.ApplicationLayer;

public interface IChangeParameterPropertyService
{
    [SuppressMessage("Style", "VSTHRD200:Используйте суффикс \"Async\" для имен асинхронных методов", Justification = "Данный метод непосредственно реализует интерфейсный контракт")]
    Task ChangeParameterValueBy(Guid parameterUId, string value, IAgent<IDeviceEditorPresenterMessage> devicePresenter);

    [SuppressMessage("Style", "VSTHRD200:Используйте суффикс \"Async\" для имен асинхронных методов", Justification = "Данный метод непосредственно реализует интерфейсный контракт")]
    Task ChangeParameterDescriptionBy(Guid parameterUId, string description, IAgent<IDeviceEditorPresenterMessage> devicePresenter);
}
