using Jalronor.Sdk.Desktop.Sessions;

namespace Jalronor.Sdk.Desktop.Ui.Components.Editor;

/// <summary>A tab opened in the <strong>editor</strong>, of any of the kinds the <strong>studio</strong> has.</summary>
public interface IEditorTab : IEditorSessionTab
{
    /// <summary>It makes sense of the designs of the tabs that show <see cref="Name"/> inform of it.</summary>
    const int NameLength = 32;

    /// <summary>What the tab says of itself at the most.</summary>
    string Title { get; }

    /// <summary>
    /// What the <strong>tab</strong> says of itself in its own heading, a <strong>truncated</strong>
    /// form of <see cref="Title"/>, that's it. Informs the rendering with the <strong>{32}</strong>
    /// <see cref="NameLength"/> for the limit of its own length.
    /// </summary>
    /// <remarks>
    /// It's a representation exclusive to thus design of it in <see cref="NameLength"/> not to the
    /// tab itself.
    /// </remarks>
    string Name => this.Title.Length <= NameLength
        ? this.Title
        : $"{this.Title[..(NameLength - 1)]}…";

    /// <summary>
    /// A glyph to let it be know which kind it is.
    /// </summary>
    /// <example>By example a glyph of document is for a document template.</example>
    string? Icon => null;

    /// <summary>
    /// Whether the tab has something not saved.
    /// </summary>
    bool Modified => false;
}
