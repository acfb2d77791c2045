/*
 * Gateway adapter command with no payload; only its success (Unit) and optional failure callbacks
 * travel with it.
 */
using AgentModel;
using FunctionalProgramming;
using System;
using System.Threading.Tasks;

namespace DeviceSettings.Application.Messages;

public sealed class Reset(
    Func<Unit, Task> onSuccess,
    Func<Task>? onFailure = null) : Command<Unit>(onSuccess, onFailure), ILanguageServerGatewayAdapterMessage;
