/*
 * Kinds of diagnostic message, whose underlying values run from 0 for Error to 3 for Information.
 */
namespace DeviceSettings.Application.BoundaryObjects
{
    public enum DiagnosticType
    {
        Error,
        Warning,
        Hint,
        Information,
    }
}
