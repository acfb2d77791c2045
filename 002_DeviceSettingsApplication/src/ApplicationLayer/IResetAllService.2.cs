using AgentModel.Contract;
using AgentModel.Messages.EventStore;
using DeviceSettings.Application.Messages.Repositories;
using EditorModule.MessageSystem;
using System.Diagnostics.CodeAnalysis;

namespace DeviceSettings.Application.ApplicationLayer;

/// <summary>
/// The parameterless ResetAll is marked obsolete; the overload takes a channel for the
/// SuccessfulResult reply.
/// </summary>
public interface IResetAllService
{
    [SuppressMessage("Style", "VSTHRD200:Используйте суффикс \"Async\" для имен асинхронных методов", Justification = "Данный метод непосредственно реализует интерфейсный контракт")]
    [Obsolete("Следует использовать Task ResetAll(IMessageChannel<SuccessfulResult> returnChannel)")]
    Task ResetAll();

    [SuppressMessage("Style", "VSTHRD200:Используйте суффикс \"Async\" для имен асинхронных методов", Justification = "Данный метод непосредственно реализует интерфейсный контракт")]
    Task ResetAll(IMessageChannel<SuccessfulResult> returnChannel);
}
