// Test helper: the plug-in as the host joins it (the host's services bound, the plug-in's module
// loaded on the UI thread), the sample catalog, and sending the host's commands.
using System.Collections.Concurrent;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using Avalonia.Controls.Templates;
using DeviceSettings.Infrastructure;
using DeviceSettings.Infrastructure.Adapters.ViewModels;
using EditorModule.Messages;
using EditorModule.Messages.CommandResults;
using EditorModule.Messages.Commands;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;
using LanguageServerGateway.Contract;
using Ninject;
using TargetParser;

namespace DeviceSettings.Tests;

internal sealed class Plugin : IDisposable
{
    public StandardKernel Kernel { get; } = new();
    public ConcurrentQueue<Exception> Errors { get; } = new();
    public ConcurrentQueue<Event> Events { get; } = new();
    public string ProjectFolder { get; } = Directory.CreateTempSubdirectory("device-project").FullName;

    public Plugin()
    {
        Kernel.Bind<IAgent<Exception>>().ToConstant(Agent.Start<Exception>("errors", e => { Errors.Enqueue(e); return Task.CompletedTask; }, _ => Task.CompletedTask));
        Kernel.Bind<IAgent<LogMessage>>().ToConstant(Agent.Start<LogMessage>("log", _ => Task.CompletedTask, _ => Task.CompletedTask));
        Kernel.Bind<IEventStore>().To<InMemoryEventStore>().InSingletonScope();
        Kernel.Bind<IEventHandler>().ToConstant(new EventPublisher(e => { Events.Enqueue(e); return Task.CompletedTask; }));
        Kernel.Bind<ITargetParser>().To<JsonTargetParser>().InSingletonScope();
        Kernel.Bind<ILanguageServerGateway>().To<InMemoryLanguageServerGateway>().InSingletonScope();
        Kernel.Load(new DeviceSettingsModule());
        Avalonia.Application.Current!.DataTemplates.AddRange(Kernel.GetAll<IDataTemplate>());
    }

    public MessageConsumer Adapter => Kernel.Get<MessageConsumer>();

    public IDocumentFactoryV2 DocumentFactory => Kernel.Get<IDocumentFactoryV2>();

    /// <summary>The sample catalog, each description's text passed through <paramref name="edit"/> when given.</summary>
    public static IReadOnlyList<TargetComponent> Catalog(Func<string, string>? edit = null)
    {
        var files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Catalog"), "*.json");
        var root = files.Single(f => Path.GetFileName(f) == "Root.json");
        string Read(string file) => (edit ?? (text => text))(File.ReadAllText(file));
        return [new TargetComponent
        {
            Content = Read(root),
            Children = files.Where(f => f != root).Select(f => new TargetComponent { Content = Read(f) }).ToList(),
        }];
    }

    /// <summary>Sends a command with a reply channel and waits for its reply, the UI loop running meanwhile.</summary>
    public CommandResult Send<TResult>(Func<ReplyChannel<TResult>, Command> command) where TResult : SuccessfulResult
    {
        var channel = new ReplyChannel<TResult>();
        _ = Adapter.Consume(command(channel));
        return Wait(channel.Reply);
    }

    public static T Wait<T>(Task<T> task)
    {
        WaitUntil(() => task.IsCompleted);
        return task.Result;
    }

    /// <summary>The file's text, or "" while it is missing or being written.</summary>
    public static string ReadFile(string path)
    {
        try { return File.ReadAllText(path); }
        catch (IOException) { return ""; }
    }

    /// <summary>Runs the UI loop until the condition holds: the agents and sagas answer on it.</summary>
    public static void WaitUntil(Func<bool> condition, int seconds = 10)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException();
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
    }

    public void Dispose() => Kernel.Dispose();
}

internal static class PluginJobs
{
    /// <summary>Creates "Device1" from the sample catalog, or the given one; returns its component id.</summary>
    public static Guid CreateDevice(this Plugin plugin, string name = "Device1", IReadOnlyList<TargetComponent>? catalog = null)
    {
        var componentUId = Guid.NewGuid();
        var result = plugin.Send<EditorModule.Messages.CommandResults.CreateComponentResult>(channel =>
            new EditorModule.Messages.Commands.CreateComponentCommand(channel)
            {
                ComponentUId = componentUId, ComponentName = name, ComponentPath = plugin.ProjectFolder, TargetComponents = catalog ?? Plugin.Catalog(),
            });
        Assert.IsType<EditorModule.Messages.CommandResults.CreateComponentResult>(result);
        return componentUId;
    }

    /// <summary>
    /// Edits a parameter's value, or one bit's, as the value box does when it is left, and waits for
    /// the end of the change's saga: its last step always tells the host whether the device has errors.
    /// </summary>
    public static void EditValue(this Plugin plugin, DeviceSettings.Infrastructure.Adapters.Presenters.DeviceEditorPresenter presenter, string name, string value)
    {
        var parameter = presenter.Shown(name);
        var statusEvents = ErrorStatusEvents(plugin);
        parameter.Value = value;
        presenter.InputOutputPresenter.ChangeParameterValueCommand.Execute(parameter);
        Plugin.WaitUntil(() => ErrorStatusEvents(plugin) > statusEvents);
    }

    /// <summary>
    /// Edits a description in a tab with no unsaved change and waits for the star that tells it is stored.
    /// </summary>
    public static void EditDescription(this DeviceSettings.Infrastructure.Adapters.Presenters.DeviceEditorPresenter presenter, string name, string description)
    {
        var parameter = presenter.Shown(name);
        parameter.Description = description;
        presenter.InputOutputPresenter.ChangeParameterDescriptionCommand.Execute(parameter);
        Plugin.WaitUntil(() => presenter.Title.EndsWith('*'));
    }

    /// <summary>A parameter or bit of the tab's settings panel, by its shown name.</summary>
    public static BaseParameterViewModel Shown(this DeviceSettings.Infrastructure.Adapters.Presenters.DeviceEditorPresenter presenter, string name) =>
        presenter.InputOutputPresenter.ViewModel.Settings.SelectMany(s => s.Parameters)
            .SelectMany(p => p is BitMaskParameterViewModel mask ? mask.BitParameters.Prepend<BaseParameterViewModel>(mask) : [p])
            .Single(p => p.Name == name);

    private static int ErrorStatusEvents(Plugin plugin) =>
        plugin.Events.Count(e => e is ComponentErrorDetectedEvent or ComponentErrorFixedEvent);

    /// <summary>The parameters of the device's build result, by id (bits as "mask.bit").</summary>
    public static Dictionary<string, string?> Build(this Plugin plugin, Guid componentUId)
    {
        var result = Assert.IsType<BuildComponentResult>(plugin.Send<BuildComponentResult>(channel => new BuildComponentCommand(channel) { ComponentUId = componentUId }));
        var values = new Dictionary<string, string?>();
        void Collect(IEnumerable<EditorModule.Messages.Parameters.BaseParameter> parameters, string prefix)
        {
            foreach (var parameter in parameters)
                switch (parameter)
                {
                    case EditorModule.Messages.Parameters.Parameter p: values[$"{prefix}{p.Id}"] = p.Value; Collect(p.ChildrenParameters, $"{prefix}{p.Id}."); break;
                    case EditorModule.Messages.Parameters.BitParameter b: values[$"{prefix}{b.BitmaskId}.{b.BitNumber}"] = b.Value; break;
                }
        }
        void Walk(IEnumerable<BuildedNestedComponent> children, string path)
        {
            foreach (var child in children.OfType<NamedBuildedNestedComponent>())
            {
                Collect(child.Parameters, $"{path}/{child.Name}:");
                Walk(child.Children, $"{path}/{child.Name}");
            }
        }
        var root = Assert.IsType<BuildedStandardComponent>(result.BuildedComponent);
        Collect(root.Parameters, "");
        Walk(root.Children, "");
        return values;
    }

    /// <summary>Opens the device's tab as the host does: the document the factory returns, drawn in a window.</summary>
    public static (DeviceSettings.Infrastructure.Adapters.Presenters.DeviceEditorPresenter Presenter, Avalonia.Controls.Window Window) OpenTab(this Plugin plugin, Guid componentUId, bool saved = true)
    {
        var task = plugin.DocumentFactory.CreateDocument(componentUId);
        Plugin.WaitUntil(() => task.IsCompleted);
        if (task.IsFaulted) throw new Exception(string.Join("\n", plugin.Errors), task.Exception);
        var document = task.Result;
        var window = new Avalonia.Controls.Window { Width = 1600, Height = 900, Content = new Avalonia.Controls.ContentControl { Content = document } };
        window.Show();
        Plugin.WaitUntil(() => document.Title.Length > 0 && document.Title.EndsWith('*') != saved);
        return ((DeviceSettings.Infrastructure.Adapters.Presenters.DeviceEditorPresenter)document, window);
    }
}
