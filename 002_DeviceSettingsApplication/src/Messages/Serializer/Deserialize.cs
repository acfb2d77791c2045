/*
 * Serializer message naming the file to read and the device it belongs to, with both checked on
 * construction.
 */
using System;

namespace DeviceSettings.Application.Messages.Serializer
{
    internal sealed class Deserialize : ISerializerMessage
    {
        public string FileName { get; }
        public Guid DeviceUId { get; }

        public Deserialize(string fileName, Guid deviceUId)
        {
            if (String.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException(null, nameof(fileName));
            }

            // Guid.Empty is rejected as well, so every built message has a non-empty device id and
            // a non-blank file name.
            if (deviceUId == Guid.Empty)
            {
                throw new ArgumentException(null, nameof(deviceUId));
            }

            FileName = fileName;
            DeviceUId = deviceUId;
        }
    }
}
