using Jalronor.Sdk.Desktop.Records;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Transfer;

/// <summary>
/// One record <see cref="TransferDialog"/>'s mechanism refused, with the reason.
/// </summary>
public sealed record TransferRefusal
{
    public required int Line { get; init; }
    public required string Reason { get; init; }

    /// <summary>
    /// The refusal a record file's <paramref name="entry"/> calls for, with its reason localized; an entry without a
    /// fault is no refusal and is rejected.
    /// </summary>
    public static TransferRefusal Of(RecordFileEntry entry, IStringLocalizer<TransferRefusal> text, int maxRecordLength = RecordFile.MaximumRecordLength)
    {
        ArgumentNullException.ThrowIfNull(entry);
        ArgumentNullException.ThrowIfNull(text);
        // Only the five faults listed make a refusal; any other value, a fault-free entry among
        // them, throws rather than producing an empty reason.
        LocalizedString reason = entry.Fault switch
        {
            RecordFileFault.InvalidJson => text["TransferRefusal_InvalidJson"],
            RecordFileFault.UnclosedList => text["TransferRefusal_UnclosedList"],
            RecordFileFault.CellCountMismatch => text["TransferRefusal_CellCountMismatch", entry.Cells?.Count ?? 0, entry.Header?.Count ?? 0],
            RecordFileFault.UnclosedQuote => text["TransferRefusal_UnclosedQuote"],
            RecordFileFault.RecordTooLarge => text["TransferRefusal_RecordTooLarge", maxRecordLength],
            _ => throw new ArgumentException("A valid record is no refusal.", nameof(entry)),
        };
        // The localized string converts to its text, so the refusal keeps the reason already in
        // the current culture.
        return new TransferRefusal { Line = entry.Line, Reason = reason };
    }
}
