/*
 * Declares the reply-less ResetAll of a partial interface. It is marked obsolete in favour of the
 * overload that takes a SuccessfulResult return channel.
 */
using System.Diagnostics.CodeAnalysis;

namespace DeviceSettings.Application.ApplicationLayer;

public partial interface IResetAllService
{
    [SuppressMessage("Style", "VSTHRD200:Используйте суффикс \"Async\" для имен асинхронных методов", Justification = "Данный метод непосредственно реализует интерфейсный контракт")]
    [Obsolete("Следует использовать Task ResetAll(IMessageChannel<SuccessfulResult> returnChannel)")]
    Task ResetAll();
}
