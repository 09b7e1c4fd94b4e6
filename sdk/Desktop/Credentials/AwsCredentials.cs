/*
 * Validates where a connection's AWS credential comes from, and lists the profile names a user can
 * pick. RefusalsWith collects every fault at once rather than stopping at the first, and it takes
 * the secret key from outside the record. A region is checked by a regular expression for the
 * shape of a region code only, not against the list of public regions. The profiles handler reads
 * the section headers of the shared config and credentials files, honours the two environment
 * variables that move those files, and merges the names into one sorted set.
 */
using System.Text.RegularExpressions;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Credentials;

/// <summary>Where a connection's AWS credential comes from; the secret key and session token are kept apart.</summary>
public sealed record AwsCredentialSettings
{
    public AwsCredentialSource Source { get; init; }
    public string? Profile { get; init; }
    public string? AccessKeyId { get; init; }
    public string? Region { get; init; }

    /// <summary>The fields these settings would be refused for.</summary>
    public IReadOnlyList<AwsCredentialRefusal> RefusalsWith(string? secretKey, bool regionAsked)
    {
        List<AwsCredentialRefusal> refused = [];
        // Each check appends to the list, so several refusals can come back together, in this
        // order.
        if (Source == AwsCredentialSource.Profile && string.IsNullOrWhiteSpace(Profile))
            refused.Add(new(AwsCredentialField.Profile, AwsCredentialRefusalReason.ProfileRequired));
        if (Source == AwsCredentialSource.AccessKey && string.IsNullOrWhiteSpace(AccessKeyId))
            refused.Add(new(AwsCredentialField.AccessKeyId, AwsCredentialRefusalReason.AccessKeyIdRequired));
        // The secret key is tested with IsNullOrEmpty, unlike the other fields, so a secret made
        // only of spaces counts as given.
        if (Source == AwsCredentialSource.AccessKey && string.IsNullOrEmpty(secretKey))
            refused.Add(new(AwsCredentialField.SecretKey, AwsCredentialRefusalReason.SecretKeyRequired));
        // A blank region is refused only when the caller asks for one. A given region is trimmed
        // before its shape is checked, so " eu-west-1 " passes.
        if (string.IsNullOrWhiteSpace(Region))
        {
            if (regionAsked)
                refused.Add(new(AwsCredentialField.Region, AwsCredentialRefusalReason.RegionRequired));
        }
        else if (!AwsRegions.IsWellFormed(Region.Trim()))
        {
            refused.Add(new(AwsCredentialField.Region, AwsCredentialRefusalReason.RegionInvalid));
        }

        return refused;
    }
}

public enum AwsCredentialSource
{
    /// <summary>The default chain: environment, shared files, instance role.</summary>
    Environment,
    Profile,
    AccessKey,
}

public enum AwsCredentialField
{
    Source,
    Profile,
    AccessKeyId,
    SecretKey,
    SessionToken,
    Region,
}

public sealed record AwsCredentialRefusal(AwsCredentialField Field, AwsCredentialRefusalReason Reason);

public enum AwsCredentialRefusalReason
{
    ProfileRequired,
    AccessKeyIdRequired,
    SecretKeyRequired,
    RegionInvalid,
    RegionRequired,
}

/// <summary>The regions of the public AWS partition.</summary>
public static partial class AwsRegions
{
    public static IReadOnlyCollection<string> Public { get; } =
    [
        "af-south-1", "ap-east-1", "ap-northeast-1", "ap-northeast-2", "ap-northeast-3", "ap-south-1",
        "ap-south-2", "ap-southeast-1", "ap-southeast-2", "ap-southeast-3", "ap-southeast-4",
        "ap-southeast-5", "ap-southeast-7", "ca-central-1", "ca-west-1", "eu-central-1", "eu-central-2",
        "eu-north-1", "eu-south-1", "eu-south-2", "eu-west-1", "eu-west-2", "eu-west-3", "il-central-1",
        "me-central-1", "me-south-1", "mx-central-1", "sa-east-1", "us-east-1", "us-east-2", "us-west-1",
        "us-west-2",
    ];

    /// <summary>Whether <paramref name="region"/> is shaped like a region code, such as <c>eu-west-1</c> or <c>us-gov-west-1</c>.</summary>
    public static bool IsWellFormed(string region) => RegionCode().IsMatch(region);

    /// <summary>
    /// The pattern takes lowercase only: two letters, then one or more lettered parts, then a
    /// number. "us-gov-west-1" matches as us, -gov, -west, -1, while "EU-west-1" and "eu-west"
    /// don't match.
    /// </summary>
    [GeneratedRegex("^[a-z]{2}(-[a-z]+)+-[0-9]+$")]
    private static partial Regex RegionCode();
}

/// <summary>The profile names of the shared AWS config and credentials files.</summary>
public sealed record ListAwsProfiles : IQuery<IReadOnlyCollection<string>>;

public sealed class ListAwsProfilesHandler : IQueryHandler<ListAwsProfiles, IReadOnlyCollection<string>>
{
    public async Task<IReadOnlyCollection<string>> HandleAsync(ListAwsProfiles query, CancellationToken cancellationToken)
    {
        string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // A non-empty environment variable replaces the default path under the user's .aws folder,
        // and an empty one is ignored.
        string config = Environment.GetEnvironmentVariable("AWS_CONFIG_FILE") is { Length: > 0 } c ? c : Path.Combine(home, ".aws", "config");
        string credentials = Environment.GetEnvironmentVariable("AWS_SHARED_CREDENTIALS_FILE") is { Length: > 0 } s ? s : Path.Combine(home, ".aws", "credentials");
        // The ordinal sorted set both orders the names and merges a profile named in both files
        // into one entry.
        SortedSet<string> names = new(StringComparer.Ordinal);
        // In the config file, "[profile dev]" gives "dev" once the eight-character prefix is cut,
        // and sections that are neither "default" nor "profile x" are skipped.
        foreach (string section in await SectionsOf(config, cancellationToken))
        {
            // The config file names profiles "profile x", except the default one.
            if (section == "default")
                names.Add(section);
            else if (section.StartsWith("profile ", StringComparison.Ordinal) && section[8..].Trim() is { Length: > 0 } name)
                names.Add(name);
        }

        // Sections of the credentials file are profile names as they stand, with no prefix.
        foreach (string section in await SectionsOf(credentials, cancellationToken))
            names.Add(section);
        return names;
    }

    private static async Task<IEnumerable<string>> SectionsOf(string file, CancellationToken cancellationToken)
    {
        // A missing file yields no sections rather than an error.
        if (!File.Exists(file))
            return [];
        string[] lines = await File.ReadAllLinesAsync(file, cancellationToken);
        // A header is a trimmed line of more than two characters in brackets, and the name inside
        // is trimmed too. So "[]" and "[ ]" give nothing, while "[ dev ]" gives "dev".
        return lines.Select(line => line.Trim())
            .Where(line => line.Length > 2 && line[0] == '[' && line[^1] == ']')
            .Select(line => line[1..^1].Trim())
            .Where(name => name.Length > 0);
    }
}
