/*
 * Keeps at most one selected row across every DataGrid nested inside an ItemsControl. On each
 * layout pass it finds the descendant grids and hooks their Loaded and Unloaded events. A loaded
 * grid gets a SelectionChanged handler, and unloading removes that handler again. When any grid's
 * selection changes, SelectedItem is cleared on every other grid under the control, and the
 * changed grid keeps its first added item or null. Removing items and leaving the visual tree both
 * unhook the grid handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using FunctionalProgramming;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Avalonia.Xaml.Interactivity;

namespace DeviceSettings.Infrastructure.Adapters.Behaviors;

internal sealed class DataGridCollectionSingleSelectionRowBehavior : Behavior<ItemsControl>
{
    protected override void OnAttachedToVisualTree()
    {
        base.OnAttachedToVisualTree();
        if (AssociatedObject == null) return;
        AssociatedObject.ItemsView.CollectionChanged += OnCollectionItemsChanged;
        // LayoutUpdated re-attaches on every layout pass; the -= before each += in the attach
        // helper stops handlers from stacking up.
        AssociatedObject.LayoutUpdated += OnLayoutUpdated;
    }

    protected override void OnDetachedFromVisualTree()
    {
        base.OnDetachedFromVisualTree();
        if (AssociatedObject == null) return;
        // Items and ItemsView are the same collection, so this removes the handler added on attach.
        AssociatedObject.Items.CollectionChanged -= OnCollectionItemsChanged;
        AssociatedObject.LayoutUpdated -= OnLayoutUpdated;

        var dataGrids = FindVisualChildren<DataGrid>(AssociatedObject);
        DetachDataGridEventHandles(dataGrids);
    }


    private void OnLayoutUpdated(object? sender, EventArgs e)
    {
        // An empty item list has no nested grids to hook, so those passes are skipped.
        if (sender is not ItemsControl itemsControl || itemsControl.Items.Count == 0) return;
        var dataGrids = FindVisualChildren<DataGrid>(itemsControl);
        AttachDataGridEventHandles(dataGrids);
    }

    private void OnCollectionItemsChanged(object? sender, NotifyCollectionChangedEventArgs? e)
    {
        // Only removals need handling here, because grids for added items are picked up by the
        // next layout pass.
        if (e?.Action != NotifyCollectionChangedAction.Remove || e.OldItems == null) return;
        // A null container yields no grids, because FindVisualChildren stops at once on null.
        foreach (var item in e.OldItems)
            DetachDataGridEventHandles(FindVisualChildren<DataGrid>(AssociatedObject?.ContainerFromItem(item)));
    }

    private void AttachDataGridEventHandles(IEnumerable<DataGrid> dataGrids)
    {
        dataGrids.ForEach(dataGrid =>
        {
            // Subscribed on each layout pass, so each handler is removed first to keep one.
            dataGrid.Loaded -= OnDataGridLoaded;
            dataGrid.Loaded += OnDataGridLoaded;
            dataGrid.Unloaded -= OnDataGridUnloaded;
            dataGrid.Unloaded += OnDataGridUnloaded;
        });
    }

    private void DetachDataGridEventHandles(IEnumerable<DataGrid> dataGrids)
    {
        dataGrids.ForEach(dataGrid =>
        {
            dataGrid.Loaded -= OnDataGridLoaded;
            dataGrid.Unloaded -= OnDataGridUnloaded;
        });
    }

    private void OnDataGridLoaded(object? sender, RoutedEventArgs e)
    {
        if (sender is not DataGrid currentDataGrid) return;
        // Removing this handler in OnDataGridUnloaded keeps reload cycles from stacking
        // subscriptions.
        currentDataGrid.SelectionChanged += OnSelectionRowChanged;
    }

    private void OnDataGridUnloaded(object? sender, RoutedEventArgs e)
    {
        if (sender is not DataGrid currentDataGrid) return;
        currentDataGrid.SelectionChanged -= OnSelectionRowChanged;
    }

    private void OnSelectionRowChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is not DataGrid currentDataGrid) return;

        var dataGrids = FindVisualChildren<DataGrid>(AssociatedObject);
        // Setting SelectedItem on another grid can raise that grid's SelectionChanged and re-enter
        // this method, which may clear this grid as well. The assignment below runs after those
        // nested calls and restores this grid's choice.
        dataGrids.Where(dataGrid => !Equals(currentDataGrid, dataGrid)).ForEach(dataGrid =>
        {
            dataGrid.SelectedItem = null;
        });

        // If a click adds row X, X is assigned again. If the change only removed rows, AddedItems
        // is empty and the grid is set to null.
        currentDataGrid.SelectedItem = e.AddedItems.Count > 0 ? e.AddedItems[0] : null;
    }

    /// <summary>
    /// Each descendant is checked and also searched again, so a grid nested below the top level can
    /// be yielded more than once. The callers give the same result on repeats, because they remove
    /// before adding or simply assign null.
    /// </summary>
    private static IEnumerable<T> FindVisualChildren<T>(Visual? parent) where T : Visual
    {
        if (parent == null) yield break;

        foreach (var child in parent.GetVisualDescendants())
        {
            if (child is T typedChild)
                yield return typedChild;

            foreach (var childOfChild in FindVisualChildren<T>(child))
                yield return childOfChild;
        }
    }
}
