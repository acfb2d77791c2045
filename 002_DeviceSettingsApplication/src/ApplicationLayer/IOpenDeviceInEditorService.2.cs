/*
 * Declares showing the device of one component, looked up by its UId. The returned Task completes
 * when the implementation is done.
 */
using AgentModel.Messages.EventStore;
using DeviceSettings.Application.Messages.Repositories;
using System.Diagnostics.CodeAnalysis;

namespace DeviceSettings.Application.ApplicationLayer;

public interface IOpenDeviceInEditorService
{
    [SuppressMessage("Style", "VSTHRD200:Используйте суффикс \"Async\" для имен асинхронных методов", Justification = "Данный метод непосредственно реализует интерфейсный контракт")]
    Task ShowBy(Guid componentUId);
}
