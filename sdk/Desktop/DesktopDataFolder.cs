using System.Text.Json;

namespace Jalronor.Sdk.Desktop;

/// <summary>
/// The per-user data folder of the desktop program, where its JSON files are kept.
/// </summary>
public sealed class DesktopDataFolder(string path)
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    /// <summary>The folder's full path.</summary>
    public string Path { get; } = System.IO.Path.GetFullPath(path);

    /// <summary>The per-user data folder of <paramref name="product"/> on this machine.</summary>
    public static DesktopDataFolder OfUser(string product) => new(System.IO.Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
        "Jalronor", product));

    /// <summary>The full path of the file <paramref name="name"/> in the folder.</summary>
    public string FileOf(string name) => System.IO.Path.Combine(Path, name);

    /// <summary>Reads the JSON file <paramref name="name"/>; null where there is none.</summary>
    public async Task<T?> ReadAsync<T>(string name, CancellationToken cancellationToken = default)
    {
        string file = FileOf(name);
        if (!File.Exists(file))
        {
            return default;
        }

        await using FileStream stream = File.OpenRead(file);
        return await JsonSerializer.DeserializeAsync<T>(stream, Json, cancellationToken);
    }

    /// <summary>
    /// Writes <paramref name="value"/> as the JSON file <paramref name="name"/>, through a file beside
    /// it, so that a reader never meets half a file.
    /// </summary>
    public async Task WriteAsync<T>(string name, T value, CancellationToken cancellationToken = default)
    {
        Directory.CreateDirectory(Path);
        string file = FileOf(name);
        string written = file + ".new";
        await using (FileStream stream = File.Create(written))
        {
            await JsonSerializer.SerializeAsync(stream, value, Json, cancellationToken);
        }

        File.Move(written, file, overwrite: true);
    }

    /// <summary>Deletes the file <paramref name="name"/>, where there is one.</summary>
    public void Delete(string name)
    {
        if (File.Exists(FileOf(name)))
        {
            File.Delete(FileOf(name));
        }
    }
}
