using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Jalronor.Sdk.Ui;

/// <summary>
/// Texts read without a service provider, as in field initialisers: the same resources the
/// injected localizers read.
/// </summary>
public static class Strings
{
    private static readonly ResourceManagerStringLocalizerFactory Factory =
        new(Options.Create(new LocalizationOptions()), NullLoggerFactory.Instance);

    /// <summary>The texts of <typeparamref name="T"/>, from the resources beside it.</summary>
    public static IStringLocalizer<T> For<T>() => new StringLocalizer<T>(Factory);

    /// <summary>The name of something not named yet.</summary>
    public static LocalizedString Untitled => Factory.Create(typeof(Strings))["Untitled"];
}
