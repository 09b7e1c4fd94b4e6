namespace Jalronor.Sdk.Domain;

/// <summary>Why a value was refused, as a code such as "desktop.projects.folder_too_long".</summary>
public sealed record Error(string Code);
