/*
 * Presenter message carrying a parameter id, a text and a uint position, none of which is
 * validated.
 */
using System;
using FunctionalProgramming;

namespace DeviceSettings.Application.Messages.DevicePresenter;
public sealed class UpdateCompletionList(Guid parameterUId, string text, uint position) : IDeviceEditorPresenterMessage
{
    public Guid ParameterUId { get; } = parameterUId;

    public string Text { get; } = text;

    public uint Position { get; } = position;
}
