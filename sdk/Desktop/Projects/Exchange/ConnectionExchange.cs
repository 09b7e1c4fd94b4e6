/*
 * Moves connections between the projects store and exchange files that hold one JSON record per
 * line. Export serializes the chosen projects without their ids and records whether secrets were
 * carried. Reading a file turns each line into an ImportCandidate checked against the stored
 * projects and folders, and each unreadable line into a fault. Import adds the chosen candidates
 * with new ids and any new folders. Names that clash with the store or with earlier lines get a
 * numbered suffix while the file is read, and import uses them as they stand.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;
using Jalronor.Sdk.Desktop.Records;

namespace Jalronor.Sdk.Desktop.Projects.Exchange;

/// <summary>A connection found in an exchange file, as it would be imported here.</summary>
public sealed record ImportCandidate
{
    /// <summary>Its place among the file's connections.</summary>
    public required int Index { get; init; }

    /// <summary>The name it gets here: the file's, or another where that is taken.</summary>
    public required string Name { get; init; }

    public required string NameInFile { get; init; }
    public ImportNameTaken NameTakenBy { get; init; }
    public string? Folder { get; init; }

    /// <summary>Whether <see cref="Folder"/> is made by the import.</summary>
    public bool NewFolder { get; init; }

    public string Summary { get; init; } = string.Empty;
    public required string Initials { get; init; }
    public IdentityColor Color { get; init; }
    public bool Tunneled { get; init; }
    public bool Favorite { get; init; }
    public IReadOnlyList<string> MissingSecrets { get; init; } = [];

    /// <summary>The files it names that this machine lacks.</summary>
    public IEnumerable<string> MissingFiles { get; init; } = [];

    public IEnumerable<ImportWarning> Warnings { get; init; } = [];

    /// <summary>
    /// Default record equality would compare the list and sequence properties by reference; this
    /// compares them element by element.
    /// </summary>
    public bool Equals(ImportCandidate? other) => other is not null && Index == other.Index && Name == other.Name
        && NameInFile == other.NameInFile && NameTakenBy == other.NameTakenBy && Folder == other.Folder
        && NewFolder == other.NewFolder && Summary == other.Summary && Initials == other.Initials && Color == other.Color
        && Tunneled == other.Tunneled && Favorite == other.Favorite && MissingSecrets.SequenceEqual(other.MissingSecrets)
        && MissingFiles.SequenceEqual(other.MissingFiles) && Warnings.SequenceEqual(other.Warnings);

    /// <summary>
    /// It hashes a subset of the fields Equals compares, so equal candidates still hash alike.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Index, Name, Folder);
}

/// <summary>
/// Here means a stored project holds the name; InFile means an earlier line of the same file took
/// it first.
/// </summary>
public enum ImportNameTaken
{
    None,
    Here,
    InFile,
}

/// <summary>What the importer noticed of its own accord.</summary>
public enum ImportWarning
{
    /// <summary>The file was written without the connection's secrets.</summary>
    SecretsNotCarried,

    /// <summary>The colour named is not one known here; the import picks one.</summary>
    UnknownColor,
}

/// <summary>The connections of an exchange file, and the lines that could not be read.</summary>
public sealed record ConnectionsFile(IReadOnlyList<ImportCandidate> Candidates, IReadOnlyList<RecordFileEntry> Faults);

/// <summary>Reads the exchange file at <paramref name="Path"/> against the connections kept here.</summary>
public sealed record ReadConnectionsFile(string Path) : IQuery<ConnectionsFile>;

/// <summary>Puts the chosen candidates in the projects store; answers how many went in.</summary>
public sealed record ImportConnections(IReadOnlyList<ImportCandidate> Chosen) : ICommand<int>;

/// <summary>Writes the projects <paramref name="Projects"/> (by id) to <paramref name="To"/>, one record a line; answers how many.</summary>
public sealed record ExportConnections(IReadOnlyList<string> Projects, bool CarrySecrets, Stream To, IProgress<int>? Written = null)
    : ICommand<int>;

public sealed class ConnectionExchangeHandlers(ProjectsStore store) :
    IQueryHandler<ReadConnectionsFile, ConnectionsFile>,
    ICommandHandler<ImportConnections, int>,
    ICommandHandler<ExportConnections, int>
{
    /// <summary>
    /// Web defaults give camelCase property names, which is why records are addressed as id, name,
    /// initials and color.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public async Task<int> HandleAsync(ExportConnections command, CancellationToken cancellationToken)
    {
        ProjectsStore.Kept kept = await store.ReadAsync(cancellationToken);
        List<JsonObject> records = [];
        // Projects are written in store order; requested ids that match no project are skipped.
        foreach (ProjectEntry project in kept.Projects.Where(p => command.Projects.Contains(p.Id)))
        {
            // The id is emptied and its property removed, so the file carries none; secretsCarried
            // records the CarrySecrets choice for the reader to warn on.
            JsonObject record = JsonSerializer.SerializeToNode(project with { Id = string.Empty }, Json)!.AsObject();
            record.Remove("id");
            record["secretsCarried"] = command.CarrySecrets;
            records.Add(record);
        }

        for (int written = 0; written < records.Count; written++)
        {
            // Records are written one per call so progress can be reported after each, as 1, 2, 3
            // for three projects.
            await RecordFile.WriteAsync(command.To, [records[written]], cancellationToken);
            command.Written?.Report(written + 1);
        }

        return records.Count;
    }

    public async Task<ConnectionsFile> HandleAsync(ReadConnectionsFile query, CancellationToken cancellationToken)
    {
        ProjectsStore.Kept kept = await store.ReadAsync(cancellationToken);
        // Clashes ignore case in the current culture; inFile holds the names already given to this
        // file's candidates.
        HashSet<string> names = new(kept.Projects.Select(p => p.Name), StringComparer.CurrentCultureIgnoreCase);
        HashSet<string> inFile = new(StringComparer.CurrentCultureIgnoreCase);
        List<ImportCandidate> candidates = [];
        List<RecordFileEntry> faults = [];
        await using FileStream stream = File.OpenRead(query.Path);
        await foreach (RecordFileEntry entry in RecordFile.ReadAsync(stream, cancellationToken))
        {
            ProjectEntry? project = null;
            List<ImportWarning> warnings = [];
            if (entry.Fault == RecordFileFault.None)
            {
                try
                {
                    // The file names no id, for each store gives its own; initials follow the name where it names none.
                    JsonObject record = entry.Record!;
                    record["id"] = string.Empty;
                    // Initials come from the first two letters or digits of the name, upper-cased:
                    // "my db" gives MY.
                    if (record["initials"] is null && record["name"]?.GetValueKind() == JsonValueKind.String)
                        record["initials"] = new string([.. record["name"]!.GetValue<string>().Where(char.IsLetterOrDigit).Take(2)]).ToUpperInvariant();
                    // A secretsCarried that is not a boolean throws InvalidOperationException,
                    // which is caught and makes the line a fault.
                    if (record["secretsCarried"]?.GetValue<bool>() == false)
                        warnings.Add(ImportWarning.SecretsNotCarried);
                    // A colour not known here is picked as a new project's is: they go round.
                    if (record["color"]?.GetValueKind() == JsonValueKind.String && !Enum.GetNames<IdentityColor>().Contains(record["color"]!.GetValue<string>(), StringComparer.OrdinalIgnoreCase))
                    {
                        // With 10 stored projects and 3 candidates so far, 13 mod 9 colours gives
                        // index 4, Coral.
                        record["color"] = ((IdentityColor)((kept.Projects.Count + candidates.Count) % Enum.GetValues<IdentityColor>().Length)).ToString();
                        warnings.Add(ImportWarning.UnknownColor);
                    }
                    project = record.Deserialize<ProjectEntry>(Json);
                }
                catch (Exception e) when (e is JsonException or InvalidOperationException)
                {
                }
            }

            if (project is null || string.IsNullOrWhiteSpace(project.Name))
            {
                // Lines the reader already faulted keep their fault; lines that gave no project or
                // no name are marked InvalidJson.
                faults.Add(entry.Fault == RecordFileFault.None ? entry with { Fault = RecordFileFault.InvalidJson } : entry);
                continue;
            }

            string nameInFile = project.Name.Trim();
            // A second "Db" in the file is marked InFile and, through the loop, becomes "Db (2)".
            ImportNameTaken taken = names.Contains(nameInFile) ? ImportNameTaken.Here
                : inFile.Contains(nameInFile) ? ImportNameTaken.InFile : ImportNameTaken.None;
            string name = nameInFile;
            for (int n = 2; names.Contains(name) || inFile.Contains(name); n++)
                name = $"{nameInFile} ({n})";
            // The final name goes into inFile, so later lines avoid it too.
            inFile.Add(name);
            // A blank folder means none. NewFolder is true for every candidate whose folder the
            // store lacks, even when several candidates share it.
            string? folder = string.IsNullOrWhiteSpace(project.Folder) ? null : project.Folder.Trim();
            // Index counts candidates only, so faulted lines leave no gap; MissingFiles stays
            // empty here.
            candidates.Add(new ImportCandidate
            {
                Index = candidates.Count,
                Name = name,
                NameInFile = nameInFile,
                NameTakenBy = taken,
                Folder = folder,
                NewFolder = folder is not null && !kept.Folders.Contains(folder, StringComparer.CurrentCultureIgnoreCase),
                Summary = project.Detail,
                Initials = project.Initials,
                Color = project.Color,
                Tunneled = project.Tunneled,
                Favorite = project.Favorite,
                MissingSecrets = project.MissingSecrets,
                Warnings = warnings,
            });
        }

        return new(candidates, faults);
    }

    public Task<int> HandleAsync(ImportConnections command, CancellationToken cancellationToken) =>
        store.ChangeAsync(kept =>
        {
            // Works on copies inside ChangeAsync and returns the new state together with the
            // count; each folder is added once, ignoring case.
            List<ProjectEntry> projects = [.. kept.Projects];
            List<string> folders = [.. kept.Folders];
            foreach (ImportCandidate candidate in command.Chosen)
            {
                if (candidate.Folder is { } folder && !folders.Contains(folder, StringComparer.CurrentCultureIgnoreCase))
                    folders.Add(folder);
                // Each import gets a fresh id of 32 hex digits without hyphens.
                projects.Add(new ProjectEntry
                {
                    Id = Guid.NewGuid().ToString("N"),
                    Name = candidate.Name,
                    Initials = candidate.Initials,
                    Color = candidate.Color,
                    Detail = candidate.Summary,
                    Tunneled = candidate.Tunneled,
                    Favorite = candidate.Favorite,
                    MissingSecrets = candidate.MissingSecrets,
                    Folder = candidate.Folder,
                });
            }

            return (kept with { Projects = projects, Folders = folders }, command.Chosen.Count);
        }, cancellationToken);
}
