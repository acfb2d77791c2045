/*
 * Holds the entries offered by a completion box; assigning a new collection raises a property
 * change through SetProperty, and the list starts empty.
 */
using System.Collections.ObjectModel;
using Alta.Themes.Controls.CompletionBox;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

public sealed class AutoCompletionViewModel : ObservableObject
{
    public ObservableCollection<CompletionItemData> CompletionItems
    {
        get => _completionItems;
        set => SetProperty(ref _completionItems, value);
    }

    private ObservableCollection<CompletionItemData> _completionItems = [];
}
