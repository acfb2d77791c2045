// Stand-in for the host editor's document system: editor tabs and the factories that create them.
using System.ComponentModel;
using UniformResourceName;

namespace EditorModule.MessageSystem;

/// <summary>
/// A document the host shows as an editor tab. The host shows <see cref="Title"/> in the tab
/// header and calls <see cref="OnClose"/> when the user closes the tab; false keeps it open.
/// </summary>
public abstract class TabDocument : INotifyPropertyChanged
{
    private string _title = string.Empty;

    protected TabDocument(Guid uniqueId) => UniqueId = uniqueId;

    /// <summary>Id of the project component shown in the tab.</summary>
    public Guid UniqueId { get; }

    /// <summary>Kind of document; the host matches it with the factory's DocumentUrn.</summary>
    public abstract Urn DocumentUrn { get; }

    public string Title
    {
        get => _title;
        set
        {
            value ??= string.Empty;
            if (string.Equals(_title, value, StringComparison.Ordinal))
                return;
            _title = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Title)));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public virtual bool IsModified() => false;

    public virtual bool OnClose() => true;
}

/// <summary>Creates the tab for a project component of the factory's document kind.</summary>
public interface IDocumentFactoryV2
{
    Urn DocumentUrn { get; }

    Task<TabDocument> CreateDocument(Guid componentUId);
}
