/*
 * Repository reset request whose optional completion callback is exposed as an Option.
 */
using FunctionalProgramming;
using System;
using System.Threading.Tasks;

namespace DeviceSettings.Application.Messages.Repositories;

internal sealed class ResetRepository(Func<Task>? onReset = null)
{
    internal Option<Func<Task>> OnReset { get; } = onReset;
}
