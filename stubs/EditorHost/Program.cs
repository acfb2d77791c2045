// Stand-in for the host editor: entry point and application. It binds the host's services in a
// Ninject kernel, loads the device-settings plug-in module and opens the main window.
// Usage: EditorHost [--project DIR] [--catalog DIR]
using AgentModel;
using AgentModel.Contract;
using AgentModel.Implementations;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Themes.Fluent;
using Avalonia.Threading;
using DeviceSettings.Infrastructure;
using EditorModule.Messages.Events;
using EditorModule.MessageSystem;
using LanguageServerGateway.Contract;
using Ninject;
using TargetParser;

namespace EditorHost;

public static class Program
{
    public static string ProjectDir { get; private set; } = "";
    public static string CatalogDir { get; private set; } = "";

    [STAThread]
    public static void Main(string[] args)
    {
        string Arg(string name, string fallback) =>
            Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
        ProjectDir = Path.GetFullPath(Arg("--project", Path.Combine(Path.GetTempPath(), "EditorHostProject")));
        CatalogDir = Path.GetFullPath(Arg("--catalog", Path.Combine(AppContext.BaseDirectory, "Catalog")));
        Directory.CreateDirectory(ProjectDir);
        AppBuilder.Configure<App>().UsePlatformDetect().LogToTrace().StartWithClassicDesktopLifetime(args);
    }
}

public sealed class App : Application
{
    public static SelectableTextBlock? LogPane { get; set; }

    /// <summary>Writes a line to standard output and to the log pane.</summary>
    public static void Log(string text)
    {
        Console.WriteLine(text);
        Dispatcher.UIThread.Post(() =>
        {
            if (LogPane is null) return;
            LogPane.Text += text + Environment.NewLine;
            (LogPane.Parent as ScrollViewer)?.ScrollToEnd();
        });
    }

    public override void Initialize()
    {
        RequestedThemeVariant = Avalonia.Styling.ThemeVariant.Light;
        Styles.Add(new FluentTheme());
        foreach (var source in new[] { "avares://Avalonia.Controls.DataGrid/Themes/Fluent.xaml",
                     "avares://Avalonia.Controls.TreeDataGrid/Themes/Fluent.axaml", "avares://Controls/Theme.axaml" })
            Styles.Add(new StyleInclude(new Uri("avares://EditorHost/")) { Source = new Uri(source) });
    }

    public override void OnFrameworkInitializationCompleted()
    {
        Dispatcher.UIThread.UnhandledException += (_, e) => { Log($"ERROR (UI thread) {e.Exception}"); e.Handled = true; };
        // On the UI thread: the plug-in's presenter manager takes its scheduler from here.
        var errors = Agent.Start<Exception>("host.errors",
            ex => { Log($"ERROR {ex}"); return Task.CompletedTask; },
            ex => { Console.Error.WriteLine(ex); return Task.CompletedTask; });
        var logs = Agent.Start<LogMessage>("host.log",
            m => { Log($"log [{m.Source}] {m.Text}"); return Task.CompletedTask; }, errors.Send);

        var kernel = new StandardKernel();
        kernel.Bind<IAgent<Exception>>().ToConstant(errors);
        kernel.Bind<IAgent<LogMessage>>().ToConstant(logs);
        kernel.Bind<IEventStore>().To<InMemoryEventStore>().InSingletonScope();
        kernel.Bind<IEventHandler>().ToConstant(new EventPublisher(e =>
        {
            var component = e switch { ComponentErrorDetectedEvent d => d.ComponentUId, ComponentErrorFixedEvent f => f.ComponentUId, _ => Guid.Empty };
            Log($"EVENT {e.GetType().Name} component {component} from {e.SenderPluginUrn}");
            return Task.CompletedTask;
        }));
        kernel.Bind<ITargetParser>().To<JsonTargetParser>().InSingletonScope();
        kernel.Bind<ILanguageServerGateway>().To<InMemoryLanguageServerGateway>().InSingletonScope();
        kernel.Load(new DeviceSettingsModule());
        foreach (var template in kernel.GetAll<IDataTemplate>())
            DataTemplates.Add(template);

        Log($"project {Program.ProjectDir}, catalog {Program.CatalogDir}");
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            desktop.MainWindow = new MainWindow(kernel.Get<MessageConsumer>(), kernel.Get<IDocumentFactoryV2>());
        base.OnFrameworkInitializationCompleted();
    }
}
