/*
 * Requests a device presenter for one component, passing its title, configuration groups and
 * settings. The optional sender is the agent that made the request, if one is given.
 */
using AgentModel.Contract;
using DeviceSettings.Application.BoundaryObjects;
using FunctionalProgramming;

namespace DeviceSettings.Application.Messages.PresenterManager;

public sealed class AddNewDevicePresenter(
    Guid componentUId,
    string title,
    FList<ConfigurationGroupData> configurationGroups,
    FList<SettingsData> settings,
    IAgent? sender = null)
{
    public Guid ComponentUId { get; } = componentUId;
    public string Title { get; } = title;
    public FList<ConfigurationGroupData> ConfigurationGroups { get; } =
        configurationGroups;
    public FList<SettingsData> Settings { get; } = settings;
    public IAgent? Sender { get; } = sender;
}
