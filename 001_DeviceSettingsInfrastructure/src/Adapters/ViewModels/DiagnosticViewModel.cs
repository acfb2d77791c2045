/*
 * Copies a diagnostic's message and type from application-layer data into an init-only model for
 * display.
 */
using DeviceSettings.Application.BoundaryObjects;

namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

internal sealed class DiagnosticViewModel
{
    public string Message { get; init; } = string.Empty;

    public DiagnosticType Type { get; init; }

    public static DiagnosticViewModel From(DiagnosticData data)
    {
        return new DiagnosticViewModel { Message = data.Message, Type = data.Type };
    }
}
