/*
 * Limits DataGrid cell editing to left-button double-clicks. Any pointer press on a cell whose
 * focus is not already inside it selects that row and column. A single click commits pending edits
 * and focuses the cell, while a repeated click sets a flag and calls BeginEdit. The
 * PreparingCellForEdit handler reads that flag, marks the triggering input event handled when the
 * flag was not set, and then clears it. Both handlers are attached on load and removed on unload.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Avalonia.Xaml.Interactivity;

namespace DeviceSettings.Infrastructure.Adapters.Behaviors;

internal sealed class DataGridCellEditByDoubleTappedBehavior : Behavior<DataGrid>
{
    private bool _shouldBeginEdit;

    protected override void OnLoaded()
    {
        base.OnLoaded();
        if (AssociatedObject == null) return;
        AssociatedObject.CellPointerPressed += OnCellPointerPressed;
        AssociatedObject.PreparingCellForEdit += OnPreparingCellForEdit;
    }

    protected override void OnUnloaded()
    {
        base.OnUnloaded();
        if (AssociatedObject == null) return;
        AssociatedObject.CellPointerPressed -= OnCellPointerPressed;
        AssociatedObject.PreparingCellForEdit -= OnPreparingCellForEdit;
    }

    private void OnPreparingCellForEdit(object? sender, DataGridPreparingCellForEditEventArgs e)
    {
        // The flag is reset after every preparation, so one double-click allows only the
        // preparation that follows it.
        if (!_shouldBeginEdit) e.EditingEventArgs!.Handled = true;
        _shouldBeginEdit = false;
    }

    private void OnCellPointerPressed(object? sender, DataGridCellPointerPressedEventArgs eventArgs)
    {
        if (AssociatedObject == null) return;
        var focusedElement = TopLevel.GetTopLevel(eventArgs.Cell)?.FocusManager?.GetFocusedElement();
        // If focus is already inside this cell, for example in its editing control, the press is
        // left to that element and selection is not touched.
        if (eventArgs.Cell.IsVisualAncestorOf(focusedElement as Visual)) return;
        AssociatedObject.SelectedIndex = eventArgs.Row.Index;
        AssociatedObject.CurrentColumn = eventArgs.Column;
        if (eventArgs.Column.IsReadOnly) return;
        var currentPoint = eventArgs.PointerPressedEventArgs.GetCurrentPoint(eventArgs.Cell);
        if (!currentPoint.Properties.IsLeftButtonPressed) return;
        // A ClickCount of 1 is a single click, and any higher count is treated as a double-click.
        if (eventArgs.PointerPressedEventArgs.ClickCount == 1)
        {
            AssociatedObject.CommitEdit();
            eventArgs.Cell.Focus();
            _shouldBeginEdit = false;
        }
        else
        {
            eventArgs.Cell.Focus();
            // The flag is set before BeginEdit so that the preparation handler it leads to lets
            // the edit through.
            _shouldBeginEdit = true;
            AssociatedObject.BeginEdit();
        }

        eventArgs.PointerPressedEventArgs.Handled = true;
    }
}
