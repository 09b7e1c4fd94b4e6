using System.Diagnostics.CodeAnalysis;
using Jalronor.Sdk.Domain;

namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// The name of a folder of projects: trimmed, at most
/// <see cref="Limit"/> characters and without a slash. Folders compare ignoring case.
/// </summary>
public sealed record ProjectFolderName
{
    public const int Limit = 60;
    public const string Required = "desktop.projects.folder_required";
    public const string TooLong = "desktop.projects.folder_too_long";
    public const string HasSlash = "desktop.projects.folder_has_slash";

    private ProjectFolderName(string value) => Value = value;

    public string Value { get; }

    public static bool TryParse(string text, [NotNullWhen(true)] out ProjectFolderName? folder, out Error error)
    {
        folder = null;
        string value = text?.Trim() ?? string.Empty;
        string? code = value.Length == 0 ? Required
            : value.Contains('/') ? HasSlash
            : value.Length > Limit ? TooLong
            : null;
        // A name taken answers no error: the empty code stands for none.
        error = new Error(code ?? string.Empty);
        if (code is not null)
        {
            return false;
        }

        folder = new ProjectFolderName(value);
        return true;
    }

    /// <summary>The refusal the store answers for <paramref name="error"/>.</summary>
    public static ProjectOrganizeRefusal RefusalOf(Error error) => error.Code switch
    {
        TooLong => ProjectOrganizeRefusal.NameTooLong,
        HasSlash => ProjectOrganizeRefusal.HasSlash,
        _ => ProjectOrganizeRefusal.NameRequired,
    };

    public override string ToString() => Value;
}
