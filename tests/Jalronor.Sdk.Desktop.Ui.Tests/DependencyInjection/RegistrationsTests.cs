/*
 * Checks what AddExample does to a collection that already holds registrations. It must replace an
 * earlier IDialogSizes with the data-folder one. It must also refuse, by throwing
 * ArgumentException, a help topic or documentation topic that it has already added.
 */
using Jalronor.Sdk.Desktop.Ui.Components.Overlays;
using Jalronor.Sdk.Desktop.Ui.DependencyInjection;
using Jalronor.Sdk.Desktop.Ui.Example;
using Jalronor.Sdk.Ui.Components.Overlays;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Jalronor.Sdk.Desktop.Ui.Tests.DependencyInjection;

public sealed class RegistrationsTests
{
    /// <summary>
    /// A do-nothing IDialogSizes, registered first only so the test can see AddExample take its
    /// place.
    /// </summary>
    private sealed class OtherSizes : IDialogSizes
    {
        public ValueTask<DialogSize?> ReadAsync(string key, CancellationToken cancellationToken = default) => default;

        public ValueTask KeepAsync(string key, DialogSize size, CancellationToken cancellationToken = default) => default;

        public ValueTask ForgetAsync(string key, CancellationToken cancellationToken = default) => default;
    }

    [Fact]
    public void TheDataFolderSizesReplaceEarlierOnesAndHelpAndDocumentationRefuseRepeats()
    {
        ServiceCollection services = new();
        services.AddScoped<IDialogSizes, OtherSizes>();
        services.AddExample(new ConfigurationBuilder().Build());

        // Assert.Single shows that the earlier registration was removed, not merely followed by a
        // second one.
        Assert.Equal(typeof(AppDataDialogSizes), Assert.Single(services, service => service.ServiceType == typeof(IDialogSizes)).ImplementationType);
        // The settings help topic and the example.more documentation topic already come from
        // AddExample, so adding either again throws.
        Assert.Throws<ArgumentException>(() => services.AddHelpTopics(topics => topics.Add("settings", new Uri("https://docs.example.org/other"))));
        Assert.Throws<ArgumentException>(() => services.AddDocumentation<ExampleDocumentation>(documentation => documentation.Topic("example.more")));
    }
}
