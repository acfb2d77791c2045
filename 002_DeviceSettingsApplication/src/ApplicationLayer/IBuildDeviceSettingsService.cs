/*
 * Declares the build entry point for one component, identified by its UId, together with a
 * return-address header typed to BuildComponentResult. The method is named Build without an Async
 * suffix, so the VSTHRD200 warning is suppressed for it.
 */
using DeviceSettings.Application.Domain;
using EditorModule.MessageSystem;
using EditorModule.MessageSystem.CommandHeaders;
using System.Linq.Expressions;
using FunctionalProgramming;
using AgentModel.Contract;
using AgentModel;
using AgentModel.Messages.EventStore;
using DeviceSettings.Application.Messages.Repositories;
using EditorModule.Messages.CommandResults;
using DeviceSettings.Application.Messages.Tcf;
using System.Diagnostics.CodeAnalysis;

namespace DeviceSettings.Application.ApplicationLayer;

public interface IBuildDeviceSettingsService
{
    [SuppressMessage("Style", "VSTHRD200:Используйте суффикс \"Async\" для имен асинхронных методов", Justification = "Данный метод непосредственно реализует интерфейсный контракт")]
    Task Build(Guid componentUId, ReturnAddressHeader<BuildComponentResult> header);
}
