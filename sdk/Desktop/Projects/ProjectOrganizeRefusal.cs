namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>Why the projects store does not take a folder's name.</summary>
public enum ProjectOrganizeRefusal
{
    NameRequired,
    NameTooLong,
    HasSlash,

    /// <summary>A folder of that name already holds projects.</summary>
    FolderNotEmpty,
}
