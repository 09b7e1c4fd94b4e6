using Jalronor.Sdk.Application.Commands;
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Ui.Components.Documentation;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Desktop.Ui.Components.Files;
using Jalronor.Sdk.Desktop.Ui.Components.Help;
using Jalronor.Sdk.Desktop.Ui.Components.History;
using Jalronor.Sdk.Desktop.Ui.Components.Overlays;
using Jalronor.Sdk.Desktop.Ui.Components.Updates;
using Jalronor.Sdk.Desktop.Settings;
using static Jalronor.Sdk.Desktop.DependencyInjection.ServiceCollectionExtensions;
using Jalronor.Sdk.Desktop.Windows;
using Jalronor.Sdk.Ui.Components.Feedback;
using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.Ui.DependencyInjection;

/// <summary>
/// The registrations of the user-interface library of the desktop applications.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers a product's help <see cref="HelpTopic">contents</see>, and completes the product's
    /// <see cref="HelpTopics">registration</see>.
    /// </summary>
    /// <param name="services">
    /// The collection of services of the product, holding its own full help registration.
    /// </param>
    /// <param name="topics">The contents of the product.</param>
    /// <returns>The <paramref name="services"/> collection.</returns>
    public static IServiceCollection AddHelpTopics(
        this IServiceCollection services, Action<HelpTopicsBuilder> topics)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(topics);

        HelpTopicsBuilder builder = new();
        topics(builder);

        // The keys of the topic instances registered before, so that a repeated key is refused.
        HashSet<string> keys = services
            .Where(service => service.ServiceType == typeof(HelpTopic))
            .Select(service => service.ImplementationInstance)
            .OfType<HelpTopic>()
            .Select(topic => topic.Key)
            .ToHashSet(StringComparer.Ordinal);

        foreach (HelpTopic topic in builder.Registered)
        {
            // Keys compare ordinally, so "Intro" and "intro" are two topics; a repeat, whether
            // from an earlier call or within this builder, throws before this topic is added,
            // though topics ahead of it in this call stay registered.
            if (!keys.Add(topic.Key))
            {
                throw new ArgumentException($"The topic '{topic.Key}' is already registered.",
                    nameof(topics));
            }

            services.AddSingleton(topic);
        }

        // HelpTopics is built once, from every HelpTopic registered by all calls; TryAdd keeps the
        // first factory, so a later call only adds its topics to the same set.
        services.TryAddSingleton(provider => new HelpTopics(
            provider.GetServices<HelpTopic>(),
            provider.GetRequiredService<Jalronor.Sdk.Desktop.Links.IExternalLinks>()));

        return services;
    }

    /// <summary>
    /// Registers a product's documentation <see cref="DocumentationTopic">contents</see>.
    /// </summary>
    /// <typeparam name="TTexts">
    /// The marker type of the resources of the product's texts.
    /// </typeparam>
    /// <param name="services">The collection of services of the product's interface.</param>
    /// <param name="topics">
    /// The contents of the product and the product's display name, in the language of the running
    /// view.
    /// </param>
    /// <returns>The <paramref name="services"/> collection.</returns>
    public static IServiceCollection AddDocumentation<TTexts>(
        this IServiceCollection services, Action<DocumentationBuilder> topics)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(topics);

        DocumentationBuilder builder = new();
        topics(builder);

        // A null product is taken to mean the builder registered no topic, and is refused before
        // anything is added.
        string? product = builder.Product
            ?? throw new ArgumentException("The documentation registers no topic.", nameof(topics));

        // Documentation is registered once per collection: a second call throws, naming the
        // product of the first and the topics it refuses, even when the topics differ.
        if (services.FirstOrDefault(service =>
                service.ServiceType == typeof(DocumentationRegistration))
            ?.ImplementationInstance is DocumentationRegistration registered)
        {
            string contents = string.Join(", ",
                builder.Registered.Select(topic => $"\'{topic.Key}\'"));

            throw new ArgumentException(
                $"The documentation of the product '{registered.Product}' is already registered, and is registered once " +
                $"for the process; the topics {contents} " +
                $"are refused.", nameof(topics));
        }

        // The marker, for the duplicate registration names the colliding product.
        services.AddSingleton(new DocumentationRegistration { Product = product });

        // HelpTopics is optional here, so documentation works without AddHelpTopics; the localizer
        // is created for TTexts when the topics are first resolved.
        services.AddSingleton(provider => new DocumentationTopics(product, builder.Registered,
            provider.GetRequiredService<IStringLocalizerFactory>().Create(typeof(TTexts)),
            provider.GetService<HelpTopics>()));
        services.TryAddScoped<IDispatcher, Dispatcher>();
        services.TryAddTransient<IQueryHandler<ReadDocumentation, string>, ReadDocumentationHandler>();
        return services;
    }

    /// <summary>
    /// Registers the own window's notifications and the file action of the desktop applications.
    /// </summary>
    /// <param name="services">The collection of services of the interface.</param>
    /// <returns>The <paramref name="services"/> collection.</returns>
    /// <remarks>
    /// Everything the own window adds is registered here, once. The desktop applications that
    /// downloads a file use <see cref="ServiceCollectionExtensions.AddDesktopFileSaving">the file
    /// saving</see>.
    /// </remarks>
    public static IServiceCollection AddWindowNotifications(
        this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // Without a registered TimeProvider the system clock is used; the logger may be absent.
        services.TryAddScoped(provider => new WindowNotificationCentre(
            provider.GetService<TimeProvider>() ?? TimeProvider.System,
            provider.GetService<ILogger<WindowNotificationCentre>>()));
        // Replace, unlike TryAdd, overrides any NotificationCentre registered earlier, so both
        // names resolve to the same scoped WindowNotificationCentre instance.
        services.Replace(ServiceDescriptor.Scoped<NotificationCentre>(
            provider => provider.GetRequiredService<WindowNotificationCentre>()));
        services.TryAddScoped<WindowCopying>();
        services.TryAddSingleton<DesktopSettingsSetAside>();

        return services;
    }

    /// <summary>
    /// Registers the saving of a downloaded file of the desktop applications.
    /// </summary>
    /// <param name="services">The collection of services of the interface.</param>
    /// <returns>The <paramref name="services"/> collection.</returns>
    /// <remarks>
    /// The own window's notifications are <see cref="AddWindowNotifications">registered</see>
    /// together, a desktop application that save a file has both.
    /// </remarks>
    public static IServiceCollection AddDesktopFileSaving(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // Saving a file shows its outcome through the window's notifications, so they are
        // registered with it; their TryAdd calls make a repeated call harmless.
        services.AddWindowNotifications();
        services.TryAddScoped<DesktopFileSaving>();

        return services;
    }

    /// <summary>
    /// Overrides the <see cref="IDialogSizes">sizes of the dialogs</see> of a desktop application by
    /// its per-user data directory.
    /// </summary>
    /// <param name="services">The collection of services of the interface.</param>
    /// <returns>The <paramref name="services"/> collection.</returns>
    public static IServiceCollection AddDesktopDialogSizes(
        this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // The dialog sizes file is registered first, as the per-user sizes read and write it.
        services.AddDesktopDialogSizesFile();
        // Every earlier IDialogSizes is removed before the per-user one is added, so it wins
        // whatever was registered before or after in TryAdd form.
        services.RemoveAll<IDialogSizes>();
        services.AddScoped<IDialogSizes, AppDataDialogSizes>();

        return services;
    }

    /// <summary>
    /// Registers the shell's running version of the desktop applications.
    /// </summary>
    /// <param name="services">The collection of services of the interface.</param>
    /// <returns>The <paramref name="services"/> collection</returns>
    public static IServiceCollection AddDesktopVersionRunning(
        this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.TryAddScoped<VersionRunning>();

        return services;
    }

    /// <summary>
    /// Registers the time of the last use of the desktop applications.
    /// </summary>
    /// <param name="services">The collection of services of the interface.</param>
    /// <returns>The <paramref name="services"/> collection.</returns>
    public static IServiceCollection AddDesktopHistoryTimes(
        this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        // Singleton, so one RelativeTime and one clock serve every scope.
        services.TryAddSingleton(provider => new RelativeTime(
            provider.GetRequiredService<IStringLocalizer<RelativeTime>>(),
            provider.GetService<TimeProvider>() ?? TimeProvider.System));

        return services;
    }
}
