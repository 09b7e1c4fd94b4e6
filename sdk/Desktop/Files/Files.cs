using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Files;

/// <summary>A kind of file a picker offers: its name and extensions, each with its dot.</summary>
public sealed class FileKind(string name, IReadOnlyList<string> extensions)
{
    /// <summary>Any file at all.</summary>
    public static FileKind Any { get; } = new("*", []);

    public string Name { get; } = name;

    public IReadOnlyList<string> Extensions { get; } = extensions;

    /// <summary>Whether <paramref name="fileName"/> is of this kind; every name is of <see cref="Any"/>.</summary>
    public bool Covers(string fileName)
        => ReferenceEquals(this, Any)
            || Extensions.Any(extension => fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase));
}

/// <summary>The system's folder manager; Other where it has no name of its own.</summary>
public enum FileManager
{
    Other,
    Explorer,
    Finder,
}

public enum FileSavingFailureKind
{
    DiskFull,
    AccessDenied,
    PathTooLong,
    InUse,
    Unsupported,
    Other,
}

/// <summary>Why a file could not be saved, with the system's words where they say more.</summary>
public sealed class FileSavingFailure
{
    private const int DiskFullOnWindows = 0x70;
    private const int NoSpaceLeft = 28;
    private const int SharingViolation = 0x20;
    private const int LockViolation = 0x21;

    private FileSavingFailure(FileSavingFailureKind kind, string? detail)
    {
        Kind = kind;
        Detail = detail;
    }

    public FileSavingFailureKind Kind { get; }

    public string? Detail { get; }

    public static FileSavingFailure Of(Exception problem)
    {
        ArgumentNullException.ThrowIfNull(problem);
        return problem switch
        {
            UnauthorizedAccessException => new(FileSavingFailureKind.AccessDenied, problem.Message),
            PathTooLongException => new(FileSavingFailureKind.PathTooLong, problem.Message),
            NotSupportedException => new(FileSavingFailureKind.Unsupported, problem.Message),
            IOException { HResult: var code } when (code & 0xFFFF) is DiskFullOnWindows or NoSpaceLeft
                => new(FileSavingFailureKind.DiskFull, problem.Message),
            IOException { HResult: var code } when (code & 0xFFFF) is SharingViolation or LockViolation
                => new(FileSavingFailureKind.InUse, problem.Message),
            _ => new(FileSavingFailureKind.Other, problem.Message),
        };
    }
}

public enum PickedFileSavedOutcome
{
    Picked,
    Cancelled,
    Failed,
}

/// <summary>How saving to a picked file went: where it went, or why it did not.</summary>
public sealed record PickedFileSaved(PickedFileSavedOutcome Outcome, string Name, string? Path = null, FileSavingFailure? Failure = null);

/// <summary>The system's folder manager.</summary>
public sealed record GetFileManager : IQuery<FileManager>;

/// <summary>Asks the user for a file to open among <paramref name="Kinds"/>; null when cancelled.</summary>
public sealed record PickFileToOpen(IReadOnlyList<FileKind> Kinds) : IQuery<string?>;

/// <summary>Asks the user where to save, and writes there through <see cref="Write"/>.</summary>
public sealed record SaveToPickedFile : ICommand<PickedFileSaved>
{
    public required string SuggestedName { get; init; }

    public required FileKind Kind { get; init; }

    public required Func<Stream, CancellationToken, Task> Write { get; init; }
}

/// <summary>Shows the file in its folder, in the system's folder manager.</summary>
public sealed record RevealFileInSystem(string Path) : ICommand;

/// <summary>Opens the file with the program the system gives its kind.</summary>
public sealed record OpenFileInSystem(string Path) : ICommand;
