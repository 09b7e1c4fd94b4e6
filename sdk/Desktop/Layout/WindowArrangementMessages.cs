using System.Security.Cryptography;
using System.Text;
using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Layout;

/// <summary>Reads the arrangement saved for <paramref name="Scope"/>, or an empty one.</summary>
public sealed record GetWindowArrangement(string Scope) : IQuery<WindowArrangement>;

/// <summary>Saves <paramref name="Arrangement"/> as the one of <paramref name="Scope"/>.</summary>
public sealed record SaveWindowArrangement(string Scope, WindowArrangement Arrangement) : ICommand;

/// <summary>Keeps each scope's arrangement in a JSON file of the per-user data folder.</summary>
public sealed class WindowArrangementFiles(DesktopDataFolder folder)
    : IQueryHandler<GetWindowArrangement, WindowArrangement>, ICommandHandler<SaveWindowArrangement>
{
    public async Task<WindowArrangement> HandleAsync(GetWindowArrangement query, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(query);
        try
        {
            return await folder.ReadAsync<WindowArrangement>(FileOf(query.Scope), cancellationToken) ?? WindowArrangement.Empty;
        }
        catch (System.Text.Json.JsonException)
        {
            // A file that can't be read starts the scope over.
            return WindowArrangement.Empty;
        }
    }

    public Task HandleAsync(SaveWindowArrangement command, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(command);
        return folder.WriteAsync(FileOf(command.Scope), command.Arrangement, cancellationToken);
    }

    /// <summary>The file of <paramref name="scope"/>, named by a hash, since a scope may hold any character.</summary>
    public static string FileOf(string scope) =>
        "window-arrangement-" + Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(scope)))[..24] + ".json";
}
