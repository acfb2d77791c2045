// Stand-in for the host editor: main window with the host's commands, the document tabs and a log pane.
// Every command goes to the plug-in through MessageConsumer.Consume with a ReplyChannel; every reply is logged.
using System.Collections.Immutable;
using System.Text;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using EditorModule.Messages;
using EditorModule.Messages.CommandResults;
using EditorModule.Messages.CommandResults.OnlineMode;
using EditorModule.Messages.Commands;
using EditorModule.Messages.Commands.OnlineMode;
using EditorModule.MessageSystem;
using BuildParameter = EditorModule.Messages.Parameters.BaseParameter;
using BuildValue = EditorModule.Messages.Parameters.Parameter;
using BuildBit = EditorModule.Messages.Parameters.BitParameter;

namespace EditorHost;

public sealed class MainWindow : Window
{
    private readonly MessageConsumer _consumer;
    private readonly IDocumentFactoryV2 _documents;
    private readonly TabControl _tabs = new();
    private readonly TextBox _path = new() { Width = 420, Watermark = "device file (.json)" };
    private readonly Dictionary<Guid, string> _files = new();
    private int _deviceCount;

    public MainWindow(MessageConsumer consumer, IDocumentFactoryV2 documents)
    {
        (_consumer, _documents) = (consumer, documents);
        Title = "Editor host (stand-in)";
        Width = 1560;
        Height = 960;

        var buttons = new WrapPanel { Margin = new Thickness(4) };
        void AddButton(string text, Func<Task> action)
        {
            var button = new Button { Content = text, Margin = new Thickness(2) };
            button.Click += async (_, _) =>
            {
                try { await action(); }
                catch (Exception ex) { App.Log($"ERROR {ex}"); }
            };
            buttons.Children.Add(button);
        }
        AddButton("New device", NewDevice);
        AddButton("Open device file", OpenDevice);
        buttons.Children.Add(_path);
        AddButton("Save", () => OnSelected(id => Send<SuccessfulResult>(c => new SaveComponentCommand(c) { ComponentUId = id })));
        AddButton("Build", () => OnSelected(id => Send<BuildComponentResult>(c => new BuildComponentCommand(c) { ComponentUId = id })));
        AddButton("Verify", () => OnSelected(id => Send<SuccessfulResult>(c => new VerifyComponentCommand(c) { ComponentUId = id })));
        AddButton("Rollback", () => OnSelected(id => Send<RollbackComponentChangesResult>(c => new RollbackComponentChangesCommand(c) { ComponentUId = id })));
        AddButton("Reset", async () => { await Send<SuccessfulResult>(c => new ResetCommand(c)); _tabs.Items.Clear(); _files.Clear(); });
        AddButton("Online mode on", () => Send<EnableOnlineModeResult>(c => new EnableOnlineModeCommand(c)));
        AddButton("Online mode off", () => Send<DisableOnlineModeResult>(c => new DisableOnlineModeCommand(c)));

        App.LogPane = new SelectableTextBlock { FontFamily = new FontFamily("monospace"), FontSize = 12, Margin = new Thickness(4) };
        var log = new ScrollViewer { Height = 220, Content = App.LogPane, HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto };
        var layout = new DockPanel();
        DockPanel.SetDock(buttons, Dock.Top);
        layout.Children.Add(buttons);
        layout.Children.Add(new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(0, 1, 0, 0), Child = log, [DockPanel.DockProperty] = Dock.Bottom });
        layout.Children.Add(_tabs);
        Content = layout;
    }

    private async Task NewDevice()
    {
        var name = $"Device{++_deviceCount}";
        var result = await Send<CreateComponentResult>(c => new CreateComponentCommand(c)
        {
            ComponentUId = Guid.NewGuid(), ComponentName = name, ComponentPath = Program.ProjectDir, TargetComponents = Catalog(),
        });
        if (result is CreateComponentResult created)
            await OpenTab(created.Component.UniqueId, created.FileNames.FirstOrDefault());
    }

    private async Task OpenDevice()
    {
        var file = _path.Text?.Trim() ?? "";
        // A file of a component the project already holds only opens that component's tab again.
        var known = _files.FirstOrDefault(entry => entry.Value == file);
        if (known.Value is not null)
        {
            var tab = _tabs.Items.OfType<TabItem>().FirstOrDefault(t => (t.Content as TabDocument)?.UniqueId == known.Key);
            if (tab is not null) _tabs.SelectedItem = tab;
            else await OpenTab(known.Key, file);
            return;
        }
        var result = await Send<SuccessfulResult>(c => new OpenComponentFromFileCommand(c)
        {
            ComponentUId = Guid.NewGuid(), FileNames = [file], TargetComponents = Catalog(),
        });
        if (result is OpenComponentFromFileResult opened)
            await OpenTab(opened.Component.UniqueId, file);
    }

    /// <summary>Runs a command on the selected tab's component; after a save the path box shows its file.</summary>
    private async Task OnSelected(Func<Guid, Task<CommandResult?>> command)
    {
        if ((_tabs.SelectedItem as TabItem)?.Content is not TabDocument document)
        {
            App.Log("no device tab selected");
            return;
        }
        if (await command(document.UniqueId) is SuccessfulResult && _files.TryGetValue(document.UniqueId, out var file))
            _path.Text = file;
    }

    /// <summary>
    /// The catalog sent with New and Open: Root.json is the root component, every other *.json file
    /// of the catalog folder is one of its children.
    /// </summary>
    private static IReadOnlyList<TargetComponent> Catalog()
    {
        var root = Path.Combine(Program.CatalogDir, "Root.json");
        var children = Directory.GetFiles(Program.CatalogDir, "*.json").Order(StringComparer.Ordinal)
            .Where(file => file != root)
            .Select(file => new TargetComponent { Content = File.ReadAllText(file) }).ToList();
        return [new TargetComponent { Content = File.ReadAllText(root), Children = children }];
    }

    private async Task OpenTab(Guid componentUId, string? file)
    {
        if (file is not null)
            _path.Text = _files[componentUId] = file;
        var document = await _documents.CreateDocument(componentUId);
        App.Log($"tab {document.GetType().Name} \"{document.Title}\" for component {componentUId}");

        var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center, [!TextBlock.TextProperty] = new Binding(nameof(TabDocument.Title)) { Source = document } };
        var close = new Button { Content = "x", Padding = new Thickness(5, 0), Margin = new Thickness(6, 0, 0, 0) };
        var tab = new TabItem { Header = new StackPanel { Orientation = Orientation.Horizontal, Children = { title, close } }, Content = document };
        close.Click += (_, _) =>
        {
            if (document.OnClose()) _tabs.Items.Remove(tab);
            else App.Log($"tab \"{document.Title}\" refused to close");
        };
        _tabs.Items.Add(tab);
        _tabs.SelectedItem = tab;
    }

    /// <summary>Sends one command and waits (at most 30 s) for its single reply, which it logs.</summary>
    private async Task<CommandResult?> Send<TResult>(Func<IMessageChannel<TResult>, Command> create) where TResult : SuccessfulResult
    {
        var channel = new ReplyChannel<TResult>();
        var command = create(channel);
        App.Log($"> {command.GetType().Name}");
        await _consumer.Consume(command);
        if (await Task.WhenAny(channel.Reply, Task.Delay(TimeSpan.FromSeconds(30))) != channel.Reply)
        {
            App.Log($"< no reply to {command.GetType().Name} within 30 s");
            return null;
        }
        var result = await channel.Reply;
        App.Log("< " + Describe(result));
        return result;
    }

    private static string Describe(CommandResult result) => result switch
    {
        CreateComponentResult r => $"CreateComponentResult component {r.Component.UniqueId} files [{string.Join(", ", r.FileNames)}]",
        OpenComponentFromFileResult r => $"OpenComponentFromFileResult component {r.Component.UniqueId}",
        RollbackComponentChangesResult r => $"RollbackComponentChangesResult component {r.Component.UniqueId}",
        BuildComponentResult r => "BuildComponentResult" + Environment.NewLine + Tree(r.BuildedComponent, "  ").TrimEnd(),
        EnableOnlineModeResult r => $"EnableOnlineModeResult components [{string.Join(", ", r.ComponentUIds)}] breakpoints {r.Breakpoints.Length}",
        UserProjectErrorResult r => $"UserProjectErrorResult plugin {r.PluginName} component {r.ComponentName}: "
            + string.Join("; ", r.Errors.Select(e => $"[{e.Code.Category} {e.Code.Code}] {e.Message}")),
        SystemErrorResult r => $"SystemErrorResult {r.Exception}",
        _ => result.GetType().Name,
    };

    /// <summary>The build tree: each component with its name, then its parameters, then its children, indented.</summary>
    private static string Tree(object node, string indent)
    {
        var (title, parameters, children) = node switch
        {
            BuildedStandardComponent c => ($"{c.Name} (component {c.UniqueId})", c.Parameters, c.Children),
            NamedBuildedNestedComponent c => ($"{c.Name} (target {c.TargetComponentId})", c.Parameters, c.Children),
            _ => (node.GetType().Name, ImmutableArray<BuildParameter>.Empty, ImmutableArray<BuildedNestedComponent>.Empty),
        };
        var text = new StringBuilder().AppendLine(indent + title);
        foreach (var parameter in parameters)
            text.AppendLine(indent + "  - " + parameter switch
            {
                BuildValue p => $"channel {p.Id} = {p.Value ?? "(null)"} (default {p.DefaultValue ?? "(null)"})",
                BuildBit b => $"channel {b.BitmaskId} bit {b.BitNumber} = {b.Value ?? "(null)"}",
                _ => parameter.GetType().Name,
            });
        foreach (var child in children)
            text.Append(Tree(child, indent + "    "));
        return text.ToString();
    }
}
