using System.Collections.Immutable;
using AgentModel;
using AgentModel.Contract;
using DeviceSettings.Application.Messages.DevicePresenter;

namespace DeviceSettings.Application.ApplicationLayer.ChangeModeSaga;

/// <summary>
/// Контекст саговой операции для выполнения команды на смену режима работы устройства, создаваемого экземпляра компонента устройства.<br /><br />
/// Содержит информацию, необходимую для идентификации нового режима, обнаружения изменения режима, инициации обновления репозитория параметров устройств, а также для информирования соответствующего представителя в адаптере пользовательского интерфейса.<br /><br />
/// Является специфическим элементом слоя использования, поддерживающим конфигурирование состояния оркестратора.
/// </summary>
/// <param name="DeviceComponentUId">Уникальный и неизменяемый идентификатор создаваемого компонента устройства.</param>
/// <param name="OldModeParameterUIds">Коллекция идентификаторов параметров предыдущего режима.</param>
/// <param name="CatalogDisplayName">Прикладное имя каталога DLL библиотеки устройства.</param>
/// <param name="ConfigurationId">Уникальный и неизменяемый идентификатор режима конфигурирования.</param>
/// <param name="ConfigurationGroupId">Уникальный и неизменяемый идентификатор группы конфигурирования, к которой относится режим.</param>
/// <param name="NewModeId">Уникальный и неизменяемый идентификатор нового режима работы устройства.</param>
/// <param name="Editor">Представитель редактора устройства в адаптере пользовательского интерфейса.</param>
public readonly record struct ChangeModeContext(
    Guid DeviceComponentUId,
    ImmutableArray<Guid> OldModeParameterUIds,
    string CatalogDisplayName,
    string ConfigurationId,
    string ConfigurationGroupId,
    string NewModeId,
    IAgent<IDeviceEditorPresenterMessage> Editor);
