using System.Reflection;
using System.Runtime.InteropServices;

namespace Jalronor.Sdk.Desktop.About;

/// <summary>What is running: the program's version, the system and the processor architecture.</summary>
public sealed record RunningBuild
{
    public string? Version { get; init; }

    public required string System { get; init; }

    public required string Architecture { get; init; }

    /// <summary>The build of this process: its entry assembly's version, on this system.</summary>
    public static RunningBuild OfThisProcess()
    {
        Assembly? entry = Assembly.GetEntryAssembly();
        string? version = entry?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            ?? entry?.GetName().Version?.ToString(3);
        return new RunningBuild
        {
            // The commit a build may append after '+' is left out.
            Version = version?.Split('+')[0],
            System = RuntimeInformation.OSDescription,
            Architecture = RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant(),
        };
    }
}
