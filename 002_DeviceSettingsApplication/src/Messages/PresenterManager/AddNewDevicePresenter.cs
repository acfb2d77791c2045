/*
 * Presenter-manager request carrying a component id, a title, configuration groups, settings and
 * an optional sending agent that defaults to null; no argument is validated.
 */
using AgentModel.Contract;
using DeviceSettings.Application.BoundaryObjects;
using FunctionalProgramming;
using System;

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

    public FList<ConfigurationGroupData> ConfigurationGroups { get; } = configurationGroups;

    public FList<SettingsData> Settings { get; } = settings;

    public IAgent? Sender { get; } = sender;
}
