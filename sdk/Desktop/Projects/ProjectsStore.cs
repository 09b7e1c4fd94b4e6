namespace Jalronor.Sdk.Desktop.Projects;

/// <summary>
/// The projects store: the projects, the folders, the favourites and their order, kept in
/// <see cref="FileName"/> of the per-user data folder. Changes are made one at a time.
/// </summary>
public sealed class ProjectsStore(DesktopDataFolder folder)
{
    public const string FileName = "projects.json";

    private readonly SemaphoreSlim _one = new(1, 1);

    /// <summary>What the file keeps; the order of each list is the list's order on screen.</summary>
    public sealed record Kept
    {
        public IReadOnlyList<ProjectEntry> Projects { get; init; } = [];

        public IReadOnlyList<string> Folders { get; init; } = [];

        public IReadOnlyList<string> Collapsed { get; init; } = [];
    }

    public async Task<Kept> ReadAsync(CancellationToken cancellationToken)
    {
        await _one.WaitAsync(cancellationToken);
        try
        {
            return await folder.ReadAsync<Kept>(FileName, cancellationToken) ?? new Kept();
        }
        finally
        {
            _one.Release();
        }
    }

    /// <summary>Writes what <paramref name="change"/> makes of the kept value, and answers its answer.</summary>
    public async Task<T> ChangeAsync<T>(Func<Kept, (Kept Kept, T Answer)> change, CancellationToken cancellationToken)
    {
        await _one.WaitAsync(cancellationToken);
        try
        {
            Kept kept = await folder.ReadAsync<Kept>(FileName, cancellationToken) ?? new Kept();
            (Kept changed, T answer) = change(kept);
            if (!ReferenceEquals(changed, kept))
            {
                await folder.WriteAsync(FileName, changed, cancellationToken);
            }

            return answer;
        }
        finally
        {
            _one.Release();
        }
    }

    public Task ChangeAsync(Func<Kept, Kept> change, CancellationToken cancellationToken)
        => ChangeAsync(kept => (change(kept), true), cancellationToken);
}
