/*
 * Repository message carrying the BaseParameter list to load.
 */
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using FunctionalProgramming;
using System;

namespace DeviceSettings.Application.Messages.Repositories;

internal sealed class Initialize
{
    internal FList<BaseParameter> Parameters { get; }

    internal Initialize(FList<BaseParameter> parameters)
    {
        // An empty FList throws ArgumentException, so every Initialize holds at least one
        // parameter.
        if (parameters.IsEmpty)
        {
            throw new ArgumentException(null, nameof(parameters));
        }

        Parameters = parameters;
    }
}
