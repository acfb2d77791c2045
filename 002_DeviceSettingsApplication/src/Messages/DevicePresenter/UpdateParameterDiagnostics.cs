/*
 * Presenter message delivering the diagnostics for one parameter as an immutable array, the same
 * shape PullDiagnostic hands to its success callback.
 */
using DeviceSettings.Application.BoundaryObjects;
using System;
using System.Collections.Immutable;

namespace DeviceSettings.Application.Messages.DevicePresenter;

public sealed class UpdateParameterDiagnostics(Guid parameterUId, ImmutableArray<DiagnosticData> diagnostics) : IDeviceEditorPresenterMessage
{
    public Guid ParameterUId { get; } = parameterUId;

    public ImmutableArray<DiagnosticData> Diagnostics { get; } = diagnostics;
}
