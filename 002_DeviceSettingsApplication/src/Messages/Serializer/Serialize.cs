/*
 * Serializer message bundling parameter snapshots, a target file name and a device snapshot.
 */
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using FunctionalProgramming;
using System;

namespace DeviceSettings.Application.Messages.Serializer;

internal sealed class Serialize : ISerializerMessage
{
    internal FList<BaseParameterSnapshot> Parameters { get; }
    internal string FileName { get; }
    internal DeviceSnapshot Device { get; }

    internal Serialize(FList<BaseParameterSnapshot> parameters, string fileName, DeviceSnapshot device)
    {
        // A null, empty or whitespace name such as "  " throws ArgumentException before any
        // property is set, so no instance holds a blank file name; the other arguments are not
        // checked.
        if (String.IsNullOrWhiteSpace(fileName))
        {
            throw new ArgumentException(null, nameof(fileName));
        }

        Parameters = parameters;
        FileName = fileName;
        Device = device;
    }
}
