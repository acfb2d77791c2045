/*
 * Diagnostic message with its type; only the type is browsable.
 */
using System.ComponentModel;

namespace DeviceSettings.Application.BoundaryObjects;

public sealed class DiagnosticData
{
    [Browsable(false)]
    public string Message { get; }
    public DiagnosticType Type { get; }

    public DiagnosticData(string message, DiagnosticType type) =>
        (Message, Type) =
        (message, type);
}
