/*
 * Declares restoring the device of one component, found by its UId, from its latest saved
 * snapshots; RollbackDeviceChangesService implements it.
 */
using AgentModel;
using AgentModel.Contract;
using DeviceSettings.Application.Domain;
using System.Diagnostics.CodeAnalysis;

namespace DeviceSettings.Application.ApplicationLayer;

public interface IRollbackDeviceChangesService
{
    [SuppressMessage("Style", "VSTHRD200:Используйте суффикс \"Async\" для имен асинхронных методов", Justification = "Данный метод непосредственно реализует интерфейсный контракт")]
    Task RollbackDeviceChangesBy(Guid deviceComponentUId);
}
