using Microsoft.AspNetCore.Components;

namespace Jalronor.Sdk.Ui.Components.Feedback;

/// <summary>What a notification tells of.</summary>
public enum NotificationKind
{
    Info,
    Success,
    Warning,
    Danger,
}

/// <summary>One notification; a repeated <see cref="Key"/> replaces the one before, "" keeps each apart.</summary>
public sealed record NotificationItem
{
    public required string Key { get; init; }

    public NotificationKind Kind { get; init; }

    public required string Title { get; init; }

    public string? Text { get; init; }

    /// <summary>The detail of a failure, shown when the notification is expanded.</summary>
    public string? Error { get; init; }

    public NotificationAction? Action { get; init; }

    public IReadOnlyList<NotificationLink> Links { get; init; } = [];

    public bool Expanded { get; init; }
}

/// <summary>The button of a notification.</summary>
public sealed record NotificationAction
{
    public required string Label { get; init; }

    public bool Disabled { get; init; }

    public EventCallback OnClick { get; init; }
}

/// <summary>A link of a notification.</summary>
public sealed record NotificationLink
{
    public required string Label { get; init; }

    public EventCallback OnClick { get; init; }
}

/// <summary>A notification opened or closed to show its detail.</summary>
public sealed record NotificationExpansion(string Key, bool Expanded);
