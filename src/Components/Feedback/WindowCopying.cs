namespace Jalronor.Sdk.Desktop.Ui.Components.Feedback;

using System.Globalization;
using System.Text;
using Jalronor.Sdk.Ui.Components.Feedback;
using Microsoft.Extensions.Localization;

/// <summary>
/// The copying a window's button does: it puts the text on the clipboard and says, through
/// <see cref="WindowNotificationCentre">the notification centre</see>, that it was copied, with
/// an excerpt of what. When copying fails no excerpt is given: what it would excerpt is exactly
/// what did not get copied.
/// </summary>
public sealed class WindowCopying
{
    /// <summary>The most characters an excerpt of what was copied shows.</summary>
    private const int ExcerptLength = 60;

    private readonly Jalronor.Sdk.Ui.Clipboard _clipboard;
    private readonly WindowNotificationCentre _notifications;
    private readonly IStringLocalizer<WindowCopying> _text;

    public WindowCopying(
        Jalronor.Sdk.Ui.Clipboard clipboard,
        WindowNotificationCentre notifications,
        IStringLocalizer<WindowCopying> text)
    {
        ArgumentNullException.ThrowIfNull(clipboard);
        ArgumentNullException.ThrowIfNull(notifications);
        ArgumentNullException.ThrowIfNull(text);

        _clipboard = clipboard;
        _notifications = notifications;
        _text = text;
    }

    /// <summary>
    /// Copies <paramref name="text"/> and announces, under <paramref name="copied"/>, that it
    /// went, with an excerpt of it, or that the clipboard would not take it.
    /// </summary>
    public Task CopyAsync(string text, string copied, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentException.ThrowIfNullOrWhiteSpace(copied);

        // The excerpt is computed from the whole text before writing, so it shows the start of
        // what goes to the clipboard.
        return CopyAsync(text, copied, Excerpt(text), cancellationToken);
    }

    /// <summary>
    /// As <see cref="CopyAsync(string, string, CancellationToken)"/>, for what must not be on the
    /// screen where someone else could read it: passwords, codes, keys. Its announcement says it
    /// was copied and names no excerpt.
    /// </summary>
    public Task CopySecretAsync(string text, string copied, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(text);
        ArgumentException.ThrowIfNullOrWhiteSpace(copied);

        // With no excerpt, the success notification has a title and no text.
        return CopyAsync(text, copied, excerpt: null, cancellationToken);
    }

    /// <summary>
    /// The start of <paramref name="text"/>, with runs of whitespace kept to single spaces and
    /// an ellipsis if it was cut short, or nothing if the text has nothing visible in it.
    /// </summary>
    public static string? Excerpt(string text)
    {
        ArgumentNullException.ThrowIfNull(text);

        var builder = new StringBuilder();

        // Counts text elements, including each inserted separating space. The ellipsis is not
        // counted.
        var visible = 0;
        var pending = false;
        var truncated = false;

        // Walks text elements, not UTF-16 units: the limit counts characters the user sees.
        var index = 0;

        while (index < text.Length)
        {
            var element = text.AsSpan(index, StringInfo.GetNextTextElementLength(text.AsSpan(index)));
            index += element.Length;

            // "\r\n" is a single text element, and a whitespace one.
            if (element.IsWhiteSpace())
            {
                // Set only once something visible is written, so leading whitespace is dropped and
                // a run of whitespace becomes one space.
                pending = builder.Length > 0;

                continue;
            }

            // A pending space takes a slot. At 59 visible with a gap before the next word, the
            // space and word would need two slots, so the excerpt ends there without a trailing
            // space.
            if (visible + (pending ? 1 : 0) >= ExcerptLength)
            {
                truncated = true;

                break;
            }

            if (pending)
            {
                builder.Append(' ');

                visible++;
                pending = false;
            }

            builder.Append(element);

            visible++;
        }

        // Empty or all-whitespace text has no excerpt.
        if (builder.Length is 0)
        {
            return null;
        }

        // Trailing whitespace is never written, because a pending space only turns into a space
        // before a visible element.
        if (!truncated)
        {
            return builder.ToString();
        }

        // No pending separator: a trailing gap is not text that was cut away, only whitespace
        // the truncation fell into, and bridging it would leave a space with nothing after it.
        return builder.Append('…').ToString();
    }

    private async Task CopyAsync(string text, string copied, string? excerpt, CancellationToken cancellationToken)
    {
        // A false result reports failure with no excerpt.
        var copiedTo = await _clipboard.WriteAsync(text, cancellationToken);

        _notifications.Show(copiedTo
            ? new NotificationItem()
                {
                    Key = string.Empty, Kind = NotificationKind.Success, Title = copied, Text = excerpt,
                }
            : new NotificationItem()
                {
                    Key = string.Empty, Kind = NotificationKind.Danger, Title = _text["WindowCopying_Failed"],
                });
    }
}
