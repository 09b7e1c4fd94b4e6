using System.Text.Json.Serialization;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>The colour that tells a project apart at a glance, behind its initials.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<IdentityColor>))]
public enum IdentityColor
{
    Sapphire,
    Emerald,
    Magenta,
    Amber,
    Coral,
    Azure,
    Olive,
    Violet,
    Teal,
}
