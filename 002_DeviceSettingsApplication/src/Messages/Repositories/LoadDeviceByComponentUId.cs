/*
 * Repository query for a device by component id; the id is not validated, so Guid.Empty passes
 * through.
 */
using DeviceSettings.Application.Domain.Device;
using DeviceSettings.Application.Domain.Parameter;
using FunctionalProgramming;
using System;

namespace DeviceSettings.Application.Messages.Repositories;

internal sealed class LoadDeviceByComponentUId(Guid componentUId)
{
    public Guid ComponentUId { get; } = componentUId;
}
