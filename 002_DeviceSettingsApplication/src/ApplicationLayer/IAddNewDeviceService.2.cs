/*
 * Declares one asynchronous handler that takes an AddDevice command and returns a Task. The
 * analyzer's Async-suffix warning is suppressed so the contract name stays as it is.
 */
using AgentModel.Contract;
using AgentModel.Messages.EventStore;
using DeviceSettings.Application.Domain;
using DeviceSettings.Application.Messages.Repositories;
using System.Diagnostics.CodeAnalysis;

namespace DeviceSettings.Application.ApplicationLayer;

public interface IAddNewDeviceService
{
    [SuppressMessage("Style", "VSTHRD200:Используйте суффикс \"Async\" для имен асинхронных методов", Justification = "Данный метод непосредственно реализует интерфейсный контракт")]
    Task Handle(AddDevice command);
}
