using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Jalronor.Sdk.Desktop.Records;

/// <summary>One record of a record file, by line, or the fault that kept it from being read.</summary>
public sealed record RecordFileEntry
{
    public required int Line { get; init; }
    public RecordFileFault Fault { get; init; }

    /// <summary>The record read, when there is no fault.</summary>
    public JsonObject? Record { get; init; }

    /// <summary>The cells of a tabular record, and the header they are matched against.</summary>
    public IReadOnlyCollection<string>? Cells { get; init; }

    public IReadOnlyCollection<string>? Header { get; init; }
}

public enum RecordFileFault
{
    None,
    InvalidJson,
    UnclosedList,
    CellCountMismatch,
    UnclosedQuote,
    RecordTooLarge,
}

/// <summary>Reads a JSON Lines file: one JSON object a line.</summary>
public static class RecordFile
{
    /// <summary>The longest record read, in characters.</summary>
    public const int MaximumRecordLength = 16 * 1024 * 1024;

    public static async IAsyncEnumerable<RecordFileEntry> ReadAsync(Stream stream,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using StreamReader reader = new(stream, Encoding.UTF8);
        int line = 0;
        while (await reader.ReadLineAsync(cancellationToken) is { } text)
        {
            line++;
            if (string.IsNullOrWhiteSpace(text))
                continue;
            if (text.Length > MaximumRecordLength)
            {
                yield return new() { Line = line, Fault = RecordFileFault.RecordTooLarge };
                continue;
            }

            RecordFileEntry entry;
            try
            {
                entry = JsonNode.Parse(text) is JsonObject record
                    ? new() { Line = line, Record = record }
                    : new() { Line = line, Fault = RecordFileFault.InvalidJson };
            }
            catch (JsonException)
            {
                entry = new() { Line = line, Fault = text.TrimStart().StartsWith('[') ? RecordFileFault.UnclosedList : RecordFileFault.InvalidJson };
            }

            yield return entry;
        }
    }

    /// <summary>Writes <paramref name="records"/> one a line.</summary>
    public static async Task WriteAsync(Stream stream, IEnumerable<JsonObject> records, CancellationToken cancellationToken = default)
    {
        await using StreamWriter writer = new(stream, new UTF8Encoding(false), leaveOpen: true);
        foreach (JsonObject record in records)
            await writer.WriteLineAsync(record.ToJsonString().AsMemory(), cancellationToken);
    }
}
