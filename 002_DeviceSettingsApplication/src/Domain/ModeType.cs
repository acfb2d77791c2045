namespace DeviceSettings.Application.Domain;

/// <summary>
/// Тип режима работы
/// </summary>
internal enum ModeType
{
    /// <summary>
    /// Чтение с устройства
    /// </summary>
    Reading,
    
    /// <summary>
    /// Запись в устройство
    /// </summary>
    Writing,
}
