// Test helper: the plug-in as the host joins it (the host's services bound, the plug-in's module
// loaded on the UI thread), the sample catalog, and sending the host's commands.
using System.Collections.Concurrent;
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using Avalonia.Controls.Templates;
using DeviceSettings.Infrastructure;
using EditorModule.Messages;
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

    public static IReadOnlyList<TargetComponent> Catalog()
    {
        var files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Catalog"), "*.json");
        var root = files.Single(f => Path.GetFileName(f) == "Root.json");
        return [new TargetComponent
        {
            Content = File.ReadAllText(root),
            Children = files.Where(f => f != root).Select(f => new TargetComponent { Content = File.ReadAllText(f) }).ToList(),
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
