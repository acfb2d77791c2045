/*
 * Declares saving a component's device. The caller supplies a channel on which SaveDeviceService
 * sends SuccessfulResult after a completed save attempt.
 */
using EditorModule.MessageSystem;
using System.Diagnostics.CodeAnalysis;

namespace DeviceSettings.Application.ApplicationLayer;

public interface ISaveDeviceService
{
    [SuppressMessage("Style", "VSTHRD200:Используйте суффикс \"Async\" для имен асинхронных методов", Justification = "Данный метод непосредственно реализует интерфейсный контракт")]
    Task SaveDeviceBy(Guid componentUId, IMessageChannel<SuccessfulResult> returnChannel);
}
