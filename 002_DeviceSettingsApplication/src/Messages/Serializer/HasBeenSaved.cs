/*
 * Serializer message pairing a device id with an FList of parameter snapshots; unlike Serialize,
 * it carries no file name or device snapshot and validates nothing.
 */
using DeviceSettings.Application.Domain.Parameter;
using FunctionalProgramming;
using System;

namespace DeviceSettings.Application.Messages.Serializer
{
    internal sealed class HasBeenSaved(Guid deviceUId, FList<BaseParameterSnapshot> parameters) : ISerializerMessage
    {
        internal FList<BaseParameterSnapshot> Parameters { get; } = parameters;
        public Guid DeviceUId { get; } = deviceUId;
    }
}
