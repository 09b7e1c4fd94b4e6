/*
 * Maps each of the nine listed IdentityColor values to the ProjectColor of the same name, as an
 * extension method.
 */
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Ui.Primitives.Feedback;

namespace Jalronor.Sdk.Desktop.Ui.Components.Projects;

public static class IdentityColors
{
    /// <summary>
    /// Any value outside the nine listed, such as an undefined integer cast to IdentityColor,
    /// throws ArgumentOutOfRangeException naming the parameter instead of falling back to some
    /// default color.
    /// </summary>
    public static ProjectColor ToProjectColor(this IdentityColor color) => color switch
    {
        IdentityColor.Sapphire => ProjectColor.Sapphire,
        IdentityColor.Emerald => ProjectColor.Emerald,
        IdentityColor.Magenta => ProjectColor.Magenta,
        IdentityColor.Amber => ProjectColor.Amber,
        IdentityColor.Coral => ProjectColor.Coral,
        IdentityColor.Azure => ProjectColor.Azure,
        IdentityColor.Olive => ProjectColor.Olive,
        IdentityColor.Violet => ProjectColor.Violet,
        IdentityColor.Teal => ProjectColor.Teal,
        _ => throw new ArgumentOutOfRangeException(nameof(color)),
    };
}
