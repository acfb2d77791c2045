/*
 * Same shape as UpdateParameterDiagnostics, but the array is exposed as Errors, so receivers tell
 * the two apart by message type.
 */
using DeviceSettings.Application.BoundaryObjects;
using System;
using System.Collections.Immutable;

namespace DeviceSettings.Application.Messages.DevicePresenter;

public sealed class UpdateParameterErrorDiagnostics(Guid parameterUId, ImmutableArray<DiagnosticData> errors) : IDeviceEditorPresenterMessage
{
    public Guid ParameterUId { get; } = parameterUId;

    public ImmutableArray<DiagnosticData> Errors { get; } = errors;
}
