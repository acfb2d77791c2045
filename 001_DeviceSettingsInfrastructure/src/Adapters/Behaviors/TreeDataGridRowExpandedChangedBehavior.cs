/*
 * Forwards a TreeDataGrid's row expand and collapse events to a bindable command, passing the
 * row's model as the parameter. Handlers are attached to the grid's source when the grid loads and
 * detached when it unloads. Both events run the same command, so the command must read the model's
 * own state to tell expanding from collapsing.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Input;
using Avalonia.Xaml.Interactivity;
using System.Windows.Input;

namespace DeviceSettings.Infrastructure.Adapters.Behaviors;

internal sealed class TreeDataGridRowExpandedChangedBehavior :
    Behavior<TreeDataGrid>
{
    public static readonly StyledProperty<ICommand> ChangeExpandingCommandProperty =
            AvaloniaProperty.Register<TreeDataGridRowExpandedChangedBehavior, ICommand>(
                nameof(ChangeExpandingCommand));

    public ICommand ChangeExpandingCommand
    {
        get => GetValue(ChangeExpandingCommandProperty);
        set => SetValue(ChangeExpandingCommandProperty, value);
    }

    protected override void OnLoaded()
    {
        base.OnLoaded();

        // Classes are invariant, so only a source declared exactly as
        // HierarchicalTreeDataGridSource<object> matches. A source with any other element type
        // gets no handlers.
        if (AssociatedObject?.Source is not HierarchicalTreeDataGridSource<object> source)
        {
            return;
        }

        source.RowExpanded += OnRowExpanded;
        source.RowCollapsed += OnRowCollapsed;
    }

    protected override void OnUnloaded()
    {
        base.OnUnloaded();

        if (AssociatedObject?.Source is not HierarchicalTreeDataGridSource<object> source)
        {
            return;
        }

        source.RowExpanded -= OnRowExpanded;
        source.RowCollapsed -= OnRowCollapsed;
    }

    private void OnRowExpanded(object? sender, RowEventArgs<HierarchicalRow<object>> e)
    {
        // A null command is skipped by the null-conditional call, so the event is simply dropped.
        ChangeExpandingCommand?.Execute(e.Row.Model);
    }

    private void OnRowCollapsed(object? sender, RowEventArgs<HierarchicalRow<object>> e)
    {
        // The collapse event runs the same command as expansion and passes the same kind of
        // argument.
        ChangeExpandingCommand?.Execute(e.Row.Model);
    }
}
