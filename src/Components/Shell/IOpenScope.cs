using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Ui.Components;

namespace Jalronor.Sdk.Desktop.Ui.Components.Shell;

/// <summary>
/// A work item held open in the editor's tab strip: the <see cref="Key"/> that identifies it, the <see cref="Name"/>
/// its tab labels it with, and the <see cref="Initials"/> and <see cref="Color"/> its square marks it with.
/// </summary>
public interface IOpenScope
{
    /// <summary>
    /// Compared ordinally by OpenScopes, so keys differing only in case are different items.
    /// </summary>
    string Key { get; }
    string Name { get; }
    string Initials { get; }
    IdentityColor Color { get; }

    /// <summary>
    /// What the tab's title adds on a line under the name, or nothing where the name is all there is to say (the
    /// default).
    /// </summary>
    string Detail => null!;
}
