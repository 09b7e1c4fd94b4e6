/*
 * Registers the areas backed by the settings file, along with the update offer and the dialog
 * sizes file. AddDesktopSettings also applies the saved language while registering. It looks for a
 * DesktopDataFolder among the registrations already made, and finds one only if it was given as an
 * instance, so AddDesktopDataFolder must run first. It then reads the settings file synchronously
 * and sets the default culture. Every update interface resolves to the one DesktopUpdates
 * singleton through Updates.
 */
using System.Globalization;
using Jalronor.Sdk.Application.Handlers;
using Jalronor.Sdk.Desktop.Confirmations;
using Jalronor.Sdk.Desktop.Dialogs;
using Jalronor.Sdk.Desktop.Reopening;
using Jalronor.Sdk.Desktop.Settings;
using Jalronor.Sdk.Desktop.Updates;
using Jalronor.Sdk.Desktop.Usage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Jalronor.Sdk.Desktop.DependencyInjection;

public static partial class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the settings file's handlers (settings, language, confirmations, usage, opening at
    /// sign-in) and starts the program in the language chosen before.
    /// </summary>
    public static IServiceCollection AddDesktopSettings(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        // Both are singletons, so one instance of each serves the whole provider.
        services.TryAddSingleton<DesktopSettingsSetAside>();
        services.TryAddSingleton<DesktopSettingsFile>();
        services.TryAddTransient<IStreamQueryHandler<WatchDesktopSettings, DesktopSettings>, WatchDesktopSettingsHandler>();
        services.TryAddTransient<ICommandHandler<SaveDesktopSettings>, SaveDesktopSettingsHandler>();
        services.TryAddTransient<IQueryHandler<GetCultureChoice, CultureChoice?>, GetCultureChoiceHandler>();
        services.TryAddTransient<ICommandHandler<ChooseCulture>, ChooseCultureHandler>();
        services.TryAddTransient<IStreamQueryHandler<WatchSetAsideSettings, string?>, WatchSetAsideSettingsHandler>();
        services.TryAddTransient<ICommandHandler<DismissSetAsideSettings>, DismissSetAsideSettingsHandler>();
        services.TryAddTransient<IQueryHandler<GetConfirmations, DesktopConfirmationChoices>, GetConfirmationsHandler>();
        services.TryAddTransient<ICommandHandler<SkipConfirmation>, SkipConfirmationHandler>();
        services.TryAddTransient<ICommandHandler<AskConfirmationAgain>, AskConfirmationAgainHandler>();
        services.TryAddTransient<IQueryHandler<GetUsageSharing, bool?>, GetUsageSharingHandler>();
        services.TryAddTransient<ICommandHandler<SetUsageSharing>, SetUsageSharingHandler>();
        services.TryAddTransient<IQueryHandler<GetReopening, ReopeningChoice?>, GetReopeningHandler>();
        services.TryAddTransient<ICommandHandler<ChooseReopening>, ChooseReopeningHandler>();

        // The language chosen before takes force now, at the start.
        if (services.FirstOrDefault(service => service.ServiceType == typeof(DesktopDataFolder))?.ImplementationInstance
            is DesktopDataFolder folder)
        {
            string? chosen;
            try
            {
                // Registration is synchronous, so the read is waited on here. A missing file gives
                // null, and malformed JSON is caught below as no choice.
                chosen = folder.ReadAsync<DesktopSettingsFile.Kept>(DesktopSettingsFile.FileName).GetAwaiter().GetResult()?.Settings.Culture;
            }
            catch (System.Text.Json.JsonException)
            {
                chosen = null;
            }
            try
            {
                if (chosen is not null)
                {
                    // A kept name such as "fr-FR" sets both the formatting culture and the
                    // interface culture. GetCultureInfo throws CultureNotFoundException for a name
                    // the system doesn't know, and that is caught below.
                    CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo(chosen);
                }
            }
            catch (CultureNotFoundException)
            {
                // A language this system doesn't know leaves the system's in force.
            }
        }
        return services;
    }

    /// <summary>Registers the update offer's handlers; the host registers the <see cref="IDesktopUpdateFeed"/>.</summary>
    public static IServiceCollection AddDesktopUpdates(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        // Registering updates brings in the settings registrations. Because of TryAdd, a second
        // call adds no duplicates, though the saved language is read again.
        services.AddDesktopSettings();
        services.TryAddSingleton(TimeProvider.System);
        services.TryAddSingleton<DesktopUpdates>();
        // Each update interface is resolved through Updates, so these transient registrations all
        // hand out the one DesktopUpdates singleton.
        services.TryAddTransient<IStreamQueryHandler<WatchDesktopUpdateOffer, DesktopUpdateOfferState>>(Updates);
        services.TryAddTransient<ICommandHandler<StartDesktopUpdateChecks>>(Updates);
        services.TryAddTransient<ICommandHandler<CheckForDesktopUpdate, DesktopUpdateCheck>>(Updates);
        services.TryAddTransient<ICommandHandler<ApplyDesktopUpdate>>(Updates);
        services.TryAddTransient<ICommandHandler<DismissDesktopUpdate>>(Updates);
        services.TryAddTransient<IQueryHandler<GetDesktopVersionRunning, string>>(Updates);
        return services;
    }

    /// <summary>Registers the handlers that keep dialog sizes in dialog-sizes.json of the per-user data folder.</summary>
    public static IServiceCollection AddDesktopDialogSizesFile(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        // DialogSizesFile is transient and needs the DesktopDataFolder that AddDesktopDataFolder
        // registers.
        services.TryAddTransient<IQueryHandler<GetDialogSize, DesktopDialogSize?>, DialogSizesFile>();
        services.TryAddTransient<ICommandHandler<KeepDialogSize>, DialogSizesFile>();
        services.TryAddTransient<ICommandHandler<ForgetDialogSize>, DialogSizesFile>();
        return services;
    }

    private static DesktopUpdates Updates(IServiceProvider provider) => provider.GetRequiredService<DesktopUpdates>();
}
