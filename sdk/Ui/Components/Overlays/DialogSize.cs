namespace Jalronor.Sdk.Ui.Components.Overlays;

/// <summary>The size, in CSS pixels, a dialog was last left at.</summary>
public sealed record DialogSize
{
    public int Width { get; init; }

    public int Height { get; init; }
}

/// <summary>Where the sizes of the dialogs with a <see cref="Dialog.SizeKey"/> are kept.</summary>
public interface IDialogSizes
{
    ValueTask<DialogSize?> ReadAsync(string key, CancellationToken cancellationToken = default);

    ValueTask KeepAsync(string key, DialogSize size, CancellationToken cancellationToken = default);

    ValueTask ForgetAsync(string key, CancellationToken cancellationToken = default);
}
