/*
 * Keeps at most one selected row across all the TreeDataGrids inside an ItemsControl's item
 * containers. Every layout pass searches the visual tree for grids and hooks their Loaded and
 * Unloaded events. Loaded adds the selection-change and pointer-press handlers, and Unloaded
 * removes them. A selection in one grid clears every other grid's RowSelection. Removing an item
 * from the collection unhooks the grids found inside that item's container.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Avalonia.Xaml.Interactivity;
using FunctionalProgramming;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace DeviceSettings.Infrastructure.Adapters.Behaviors;

internal sealed class TreeDataGridCollectionSingleSelectionRowBehavior :
    Behavior<ItemsControl>
{
    #region Override methods

    protected override void OnAttachedToVisualTree()
    {
        base.OnAttachedToVisualTree();

        if (AssociatedObject is null)
        {
            return;
        }

        AssociatedObject.ItemsView.CollectionChanged += OnCollectionItemsChanged;
        AssociatedObject.LayoutUpdated += OnLayoutUpdated;
    }

    protected override void OnDetachedFromVisualTree()
    {
        base.OnDetachedFromVisualTree();

        if (AssociatedObject is null)
        {
            return;
        }

        AssociatedObject.Items.CollectionChanged -= OnCollectionItemsChanged;
        AssociatedObject.LayoutUpdated -= OnLayoutUpdated;

        DetachDataGridEventHandles(FindVisualChildren<TreeDataGrid>(AssociatedObject));
    }

    #endregion

    #region Handle methods

    private void OnLayoutUpdated(object sender, EventArgs e)
    {
        // With no items there are no containers and so no grids to wire up.
        if (sender is not ItemsControl itemsControl ||
            itemsControl.Items.Count == 0)
        {
            return;
        }

        AttachDataGridEventHandles(FindVisualChildren<TreeDataGrid>(itemsControl));
    }

    private void OnCollectionItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Only removals need cleanup. Add, Replace, Move and Reset actions are ignored here.
        if (e is null ||
            e.Action != NotifyCollectionChangedAction.Remove ||
            e.OldItems is null)
        {
            return;
        }

        foreach (var oldItems in e.OldItems)
        {
            DetachDataGridEventHandles(
                FindVisualChildren<TreeDataGrid>(AssociatedObject?.ContainerFromItem(oldItems)));
        }
    }

    #endregion

    #region Private methods

    private void AttachDataGridEventHandles(IEnumerable<TreeDataGrid> dataGrids)
    {
        dataGrids.ForEach(dataGrid =>
        {
            dataGrid.Loaded -= OnDataGridLoaded;
            dataGrid.Loaded += OnDataGridLoaded;
            dataGrid.Unloaded -= OnDataGridUnloaded;
            dataGrid.Unloaded += OnDataGridUnloaded;
        });
    }

    private void DetachDataGridEventHandles(IEnumerable<TreeDataGrid> dataGrids)
    {
        dataGrids.ForEach(dataGrid =>
        {
            dataGrid.Loaded -= OnDataGridLoaded;
            dataGrid.Unloaded -= OnDataGridUnloaded;
        });
    }

    private void OnDataGridLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not TreeDataGrid treeDataGrid)
        {
            return;
        }

        treeDataGrid.SelectionChanged += OnSelectionRowChanged;
        // A tunneling handler with handledEventsToo runs before the row's own handling, and it
        // still runs when a child control marks the press as handled. That way a click on an
        // editor cell still selects its row.
        treeDataGrid.AddHandler(InputElement.PointerPressedEvent, OnDataGridPointerPressed, RoutingStrategies.Tunnel, handledEventsToo: true);
    }

    private void OnDataGridUnloaded(object sender, RoutedEventArgs e)
    {
        if (sender is not TreeDataGrid treeDataGrid)
        {
            return;
        }

        treeDataGrid.SelectionChanged -= OnSelectionRowChanged;
        // Removes the tunneling pointer handler added in OnDataGridLoaded, so an unloaded grid no
        // longer selects rows.
        treeDataGrid.RemoveHandler(InputElement.PointerPressedEvent, OnDataGridPointerPressed);
    }

    private void OnSelectionRowChanged(object sender, TreeDataGridSelectionChangedEventArgs args)
    {
        // Clearing another grid raises that grid's SelectionChanged with no selected indexes. The
        // empty check returns there, which stops the clearing from cascading back and forth
        // between grids.
        if (sender is not TreeDataGrid currentTreeDataGrid ||
            !args.SelectedIndexes.Any())
        {
            return;
        }

        // The visual tree is searched again on every selection change, so grids added since the
        // last layout pass are included.
        FindVisualChildren<TreeDataGrid>(AssociatedObject).
            Where(treeDataGrid => treeDataGrid != currentTreeDataGrid).
            ForEach(treeDataGrid => treeDataGrid.RowSelection?.Clear());

        if (currentTreeDataGrid.RowSelection is null)
        {
            return;
        }

        // Makes sure the first reported index is actually selected in the grid that raised the
        // event once the other grids are cleared.
        if (!currentTreeDataGrid.RowSelection.IsSelected(args.SelectedIndexes[0]))
        {
            currentTreeDataGrid.RowSelection.Select(args.SelectedIndexes[0]);
        }
    }

    private static void OnDataGridPointerPressed(object sender, PointerPressedEventArgs e)
    {
        if (sender is not TreeDataGrid treeDataGrid ||
            treeDataGrid.RowSelection is null)
        {
            return;
        }

        // Hit-tests by hand: each row's origin is translated into grid coordinates and the pointer
        // is tested against that rectangle. For example, a row at (0,40) sized 200x24 contains a
        // press at (10,50).
        var row = FindVisualChildren<TreeDataGridRow>(treeDataGrid).
             FirstOrDefault(x => x.TranslatePoint(new Point(), treeDataGrid) is { } point &&
                                 new Rect(point, x.Bounds.Size).Contains(e.GetPosition(treeDataGrid)));
        // Skips presses outside any row and rows whose RowIndex is negative.
        if (row?.Rows is null || row.RowIndex < 0)
        {
            return;
        }

        // RowSelection works on model indexes, so the flat row index is converted to a path. With
        // the first root expanded, row 2 (root0, child0, child1) becomes model index (0,1).
        treeDataGrid.RowSelection.Select(
            row.Rows.RowIndexToModelIndex(row.RowIndex));
    }

    /// <summary>
    /// Lazily walks all descendants depth-first in pre-order, excluding the parent itself. It
    /// yields nested matches too, so grids inside grids are found.
    /// </summary>
    private static IEnumerable<T> FindVisualChildren<T>(Visual parent) where T : Visual
    {
        foreach (var child in parent.GetVisualChildren())
        {
            if (child is T childT)
            {
                yield return childT;
            }

            foreach (var grandChild in FindVisualChildren<T>(child))
            {
                yield return grandChild;
            }
        }
    }

    #endregion
}
