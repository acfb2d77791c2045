/*
 * Carries one request to switch a configuration to a new mode: a catalog display name, the
 * configuration and group ids, the new mode id, the project component Guid and two presenter
 * agents. The constructor validates its inputs, so no instance can hold a blank identifier or an
 * empty Guid.
 */
using AgentModel.Contract;
using DeviceSettings.Application.Messages.DevicePresenter;

namespace DeviceSettings.Application.ApplicationLayer;

public sealed class ChangeMode
{
    public string CatalogDisplayName { get; }
    public string ConfigurationId { get; }
    public string ConfigurationGroupId { get; }
    public string NewModeId { get; }
    public Guid ProjectComponentUId { get; }
    public IAgent Presenter { get; }
    public IAgent<IDeviceEditorPresenterMessage> DevicePresenter { get; }


    public ChangeMode(
        string catalogDisplayName,
        string configurationId,
        string configurationGroupId,
        string newModeId,
        Guid projectComponentUId,
        IAgent presenter,
        IAgent<IDeviceEditorPresenterMessage> devicePresenter)
    {
        // IsNullOrWhiteSpace rejects null, empty and whitespace-only strings alike, and each
        // exception carries the failing parameter's name.
        if (string.IsNullOrWhiteSpace(catalogDisplayName))
            throw new ArgumentException(null, nameof(catalogDisplayName));

        if (string.IsNullOrWhiteSpace(configurationId))
            throw new ArgumentException(null, nameof(configurationId));

        if (string.IsNullOrWhiteSpace(configurationGroupId))
            throw new ArgumentException(null, nameof(configurationGroupId));

        if (string.IsNullOrWhiteSpace(newModeId))
            throw new ArgumentException(null, nameof(newModeId));

        // Guid.Empty is refused so the component identity always has a real value. Only the string
        // and Guid arguments are validated, not the two agents.
        if (projectComponentUId.Equals(Guid.Empty))
            throw new ArgumentException(null, nameof(projectComponentUId));

        CatalogDisplayName = catalogDisplayName;
        ConfigurationId = configurationId;
        ConfigurationGroupId = configurationGroupId;
        NewModeId = newModeId;
        ProjectComponentUId = projectComponentUId;
        Presenter = presenter;
        DevicePresenter = devicePresenter;
    }
}
