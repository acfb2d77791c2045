/*
 * Messages for a serializer. Serialize carries parameter snapshots, a file name and a device
 * snapshot. Deserialize names a file and the device it belongs to. HasBeenSaved reports the saved
 * parameters for a device, and ResetSerializer carries no data.
 */
using DeviceSettings.Application.Domain;
using FunctionalProgramming;

namespace DeviceSettings.Application.Messages.Serializer;

internal sealed class HasBeenSaved (
    Guid deviceUId,
    FList<ParameterSnapshot> parameters) : ISerializerMessage
{
    internal FList<ParameterSnapshot> Parameters { get; } = parameters;
    public Guid DeviceUId { get; } = deviceUId;
}

internal sealed class Serialize : ISerializerMessage
{
    internal FList<ParameterSnapshot> Parameters { get; }
    internal string FileName { get; }
    internal DeviceSnapshot Device { get; }
    internal Serialize(
        FList<ParameterSnapshot> parameters,
        string fileName,
        DeviceSnapshot device)
    {
        // A blank file name throws ArgumentException, while the snapshots are stored without
        // checks.
        if (string.IsNullOrWhiteSpace(fileName))
            throw new ArgumentException(null, nameof(fileName));
        Parameters = parameters;
        FileName = fileName;
        Device = device;
    }
}

internal sealed class Deserialize : ISerializerMessage
{
    public string FileName { get; }
    public Guid DeviceUId { get; }

    public Deserialize(string fileName, Guid deviceUId)
    {
        if (string.IsNullOrWhiteSpace(fileName))
            throw new ArgumentException(null, nameof(fileName));
        // Deserialize also rejects an empty device id, not only a blank file name.
        if (deviceUId == Guid.Empty)
            throw new ArgumentException(null, nameof(deviceUId));
        FileName = fileName;
        DeviceUId = deviceUId;
    }
}

internal sealed class ResetSerializer : ISerializerMessage
{
}
