/*
 * Converts an editor-side completion item into the completion box's own item type. It copies each
 * text-edit range field by field, Position by Position, so the two models share no instances of
 * those types.
 */
namespace DeviceSettings.Infrastructure;

internal static class Translator
{
    internal static Galtenix.Themes.Controls.CompletionBox.CompletionItemData From(EditorModule.MessageSystem.CompletionItem item)
    {
        // This stays null when the item has no TextEdit, so the converted item then carries no
        // edit either.
        Galtenix.Themes.Controls.CompletionBox.TextEdit? newTextEdit = null;

        if (item.TextEdit.HasValue)
        {
            var textEdit = item.TextEdit.Value;

            // The three ranges convert independently, each to null when absent. For example, an
            // edit with Range and ReplaceRange but no InsertRange yields a TextEdit whose second
            // argument is null. The Line and Character values are copied unchanged, with no
            // offset.
            newTextEdit = new Galtenix.Themes.Controls.CompletionBox.TextEdit(
                textEdit.Range.HasValue
                    ? new Galtenix.Themes.Controls.CompletionBox.Range(
                        new Galtenix.Themes.Controls.CompletionBox.Position(textEdit.Range.Value.Start.Line, textEdit.Range.Value.Start.Character),
                        new Galtenix.Themes.Controls.CompletionBox.Position(textEdit.Range.Value.End.Line, textEdit.Range.Value.End.Character))
                    : null,
                 textEdit.InsertRange.HasValue
                    ? new Galtenix.Themes.Controls.CompletionBox.Range(
                        new Galtenix.Themes.Controls.CompletionBox.Position(textEdit.InsertRange.Value.Start.Line, textEdit.InsertRange.Value.Start.Character),
                        new Galtenix.Themes.Controls.CompletionBox.Position(textEdit.InsertRange.Value.End.Line, textEdit.InsertRange.Value.End.Character))
                    : null,
                 textEdit.ReplaceRange.HasValue
                    ? new Galtenix.Themes.Controls.CompletionBox.Range(
                        new Galtenix.Themes.Controls.CompletionBox.Position(textEdit.ReplaceRange.Value.Start.Line, textEdit.ReplaceRange.Value.Start.Character),
                        new Galtenix.Themes.Controls.CompletionBox.Position(textEdit.ReplaceRange.Value.End.Line, textEdit.ReplaceRange.Value.End.Character))
                    : null);
        }

        // ImageSource, Name and Type are passed straight to the constructor without conversion.
        // Only the text edit is rebuilt.
        return new Galtenix.Themes.Controls.CompletionBox.CompletionItemData(item.ImageSource, item.Name, item.Type, newTextEdit);
    }
}
