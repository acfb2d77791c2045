/*
 * Holds a list of completion items for binding; assigning a new collection raises a change
 * notification through SetProperty, while adds and removes notify through the collection itself.
 */
using System.Collections.ObjectModel;
using Alta.Themes.Controls.CompletionBox;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DeviceSettings.Infrastructure.Adapters.ViewModels;

public sealed class AutoCompletionViewModel : ObservableObject
{
    private ObservableCollection<CompletionItemData> _completionItems = [];

    public ObservableCollection<CompletionItemData> CompletionItems
    {
        get => _completionItems;
        set => SetProperty(ref _completionItems, value);
    }
}
