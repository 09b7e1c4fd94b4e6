/*
 * Covers moving connections in and out of the example. It takes in the export and import dialogs
 * and the ExportConnections, ReadConnectionsFile and ImportConnections commands. It also covers
 * the transfer dialog's progress and refusals, and ConnectionActions exporting through the browser
 * files script. Commands and queries go through the dispatcher from the test services, and files
 * go under the context's data folder. An import is first read into candidates; the dialog lets the
 * user pick among them, and only ImportConnections then adds the chosen ones.
 */
using Jalronor.Sdk.Application.Dispatching;
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Projects.Exchange;
using Jalronor.Sdk.Desktop.Records;
using Jalronor.Sdk.Desktop.Ui.Components.Connections;
using Jalronor.Sdk.Desktop.Ui.Components.Feedback;
using Jalronor.Sdk.Desktop.Ui.Components.Transfer;
using Jalronor.Sdk.Desktop.Ui.Example.Components.Connections;
using Jalronor.Sdk.Stubs.Shell;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Connections;

public sealed class ExchangeAndTransferTests : ExampleContext
{
    /// <summary>
    /// Resolved from the test services on each use.
    /// </summary>
    private IDispatcher Dispatcher => Services.GetRequiredService<IDispatcher>();

    [Fact]
    public async Task Connections_exported_come_back_renamed_where_taken_and_only_the_chosen_are_imported()
    {
        // carried stays null unless OnExport is raised.
        bool? carried = null;
        var export = Render<ExportConnectionsDialog>(ps => ps.Add(p => p.Count, 2).Add(p => p.OnExport, carry => carried = carry));
        Assert.Equal("Export 2 connections", export.Find(".dialog-title").TextContent);
        // Ticking the first checkbox makes OnExport receive true.
        await export.InvokeAsync(() => export.Find("input[type=checkbox]").Change(true));
        await export.InvokeAsync(() => export.Find("[data-action=export]").Click());
        Assert.True(carried);

        ProjectEntry billing = await Dispatcher.SendAsync(new AddProject("Billing"));
        ProjectEntry orders = await Dispatcher.SendAsync(new AddProject("Orders"));
        string file = Path.Combine(DataFolder, "connections.jsonl");
        await using (FileStream stream = File.Create(file))
            Assert.Equal(2, await Dispatcher.SendAsync(new ExportConnections([billing.Id, orders.Id], false, stream)));
        // Adds a third valid line that reuses the name Billing, then a line that is not JSON. The
        // file now has four lines, and the fourth is faulty.
        File.AppendAllText(file, "{\"name\": \"Billing\", \"initials\": \"BI\", \"folder\": \"Imported\"}\nnot json\n");

        ConnectionsFile read = await Dispatcher.QueryAsync(new ReadConnectionsFile(file));
        Assert.Equal(4, Assert.Single(read.Faults).Line);
        // Taken names get a counter. Billing and Orders both exist, so they become (2); the second
        // Billing in the file takes (3), because the earlier line already holds Billing (2).
        Assert.Equal(["Billing (2)", "Orders (2)", "Billing (3)"], read.Candidates.Select(c => c.Name));
        Assert.Equal([ImportNameTaken.Here, ImportNameTaken.Here, ImportNameTaken.Here], read.Candidates.Select(c => c.NameTakenBy));
        // Exporting without secrets makes each candidate warn that its secrets were not carried.
        Assert.Contains(ImportWarning.SecretsNotCarried, read.Candidates[0].Warnings);

        IReadOnlyList<ImportCandidate>? imported = null;
        // SecretLabels returns the labels as given and WarningText uses the enum name, so rows
        // show raw values.
        var import = Render<ImportConnectionsDialog>(ps => ps.Add(p => p.Candidates, read.Candidates)
            .Add(p => p.SecretLabels, labels => labels).Add(p => p.WarningText, warning => warning.ToString())
            .Add(p => p.OnImport, chosen => imported = chosen));
        // The third candidate names the folder Imported, which does not exist yet, so its row
        // carries the new-folder message.
        Assert.Equal("ImportConnections_NewFolder", import.FindAll(".import-connections-row")[2].QuerySelector("[data-message=ImportConnections_NewFolder]")?.GetAttribute("data-message"));
        // Unticking the second row, Orders (2), leaves two of three chosen.
        await import.InvokeAsync(() => import.FindAll(".import-connections-row input[type=checkbox]")[1].Change(false));
        Assert.Equal("Import 2", import.Find("[data-action=import]").TextContent.Trim());

        // A new list without the one left out counts every one it lists.
        import.Render(ps => ps.Add(p => p.Candidates, [read.Candidates[0], read.Candidates[2]]));
        Assert.Equal("2", import.Find("[data-action=import]").GetAttribute("data-count"));
        import.Render(ps => ps.Add(p => p.Candidates, read.Candidates));
        // With all three back the count is three again, so choices reset when Candidates changes.
        // That is why the second row is unticked once more before importing.
        Assert.Equal("3", import.Find("[data-action=import]").GetAttribute("data-count"));
        await import.InvokeAsync(() => import.FindAll(".import-connections-row input[type=checkbox]")[1].Change(false));
        await import.InvokeAsync(() => import.Find("[data-action=import]").Click());
        Assert.Equal(["Billing (2)", "Billing (3)"], imported!.Select(c => c.Name));

        // ImportConnections returns the number added. Listing with Billing then gives the original
        // and both copies, and no Orders line.
        Assert.Equal(2, await Dispatcher.SendAsync(new ImportConnections(imported!)));
        ProjectListLines lines = await Dispatcher.QueryAsync(new GetProjectList("Billing"));
        Assert.Equal(["Billing", "Billing (2)", "Billing (3)"], lines.All.Select(line => line.Project?.Name).OfType<string>().Order());
    }

    [Fact]
    public async Task The_transfer_dialog_counts_on_stops_once_and_lists_the_first_refusals_by_line()
    {
        int stopped = 0;
        // Done 0 of Total 10 shows the plain progress message.
        var transfer = Render<TransferDialog>(ps => ps.Add(p => p.Title, "Importing").Add(p => p.Done, 0).Add(p => p.Total, 10)
            .Add(p => p.OnStop, () => stopped++));
        Assert.Equal("TransferDialog_Progress", transfer.Find(".transfer-progress").GetAttribute("data-message"));
        // The new count is waited for, since the redraw after Report is not awaited here.
        transfer.Instance.Report(4);
        transfer.WaitForAssertion(() => Assert.Equal("4", transfer.Find(".transfer-progress").GetAttribute("data-count")), TimeSpan.FromSeconds(10));
        // Stopping raises OnStop once, then disables the button and switches the message to
        // Stopping.
        await transfer.InvokeAsync(() => transfer.Find("[data-action=stop]").Click());
        Assert.Equal("ProgressBar_Stopping", transfer.Find(".transfer-progress").GetAttribute("data-message"));
        Assert.True(transfer.Find("[data-action=stop]").HasAttribute("disabled"));
        Assert.Equal(1, stopped);

        var refusalText = Services.GetRequiredService<IStringLocalizer<TransferRefusal>>();
        List<TransferRefusal> refusals = [.. Enumerable.Range(1, 12).Select(line => TransferRefusal.Of(
            new RecordFileEntry { Line = line, Fault = RecordFileFault.CellCountMismatch, Cells = ["a"], Header = ["a", "b"] }, refusalText))];
        // With an outcome, Done 7 becomes the written count. RefusalsText being present makes the
        // copy button appear.
        transfer.Render(ps => ps.Add(p => p.Done, 7).Add(p => p.Outcome, new TransferOutcome
        {
            Path = "out.jsonl",
            Refusals = refusals,
            RefusalsText = TransferOutcome.TextOf(refusals, Services.GetRequiredService<IStringLocalizer<TransferDialog>>()),
        }));
        Assert.Equal("Wrote 7 items to out.jsonl.", transfer.Find(".transfer-summary .banner-text, .transfer-summary").TextContent.Trim().Split('\n')[0].Trim());
        // Only the first ten refusals are listed by line; the remaining two are counted on the
        // "more" element.
        Assert.Equal(10, transfer.FindAll(".transfer-refusal[data-line]").Count);
        Assert.Equal("Line 1: 1 cells where the header has 2", transfer.Find(".transfer-refusal").TextContent);
        Assert.Equal("2", transfer.Find(".transfer-refusal-more").GetAttribute("data-count"));
        Assert.Single(transfer.FindAll("[data-action=copy-refusals]"));

        // Without RefusalsText the copy button is not offered.
        transfer.Render(ps => ps.Add(p => p.Outcome, new TransferOutcome { Path = "out.jsonl", Refusals = refusals }));
        Assert.Empty(transfer.FindAll("[data-action=copy-refusals]"));
    }

    [Fact]
    public async Task A_faulty_secrets_mark_is_refused_by_its_line_and_an_unknown_colour_is_picked_and_told()
    {
        string file = Path.Combine(DataFolder, "edited.jsonl");
        File.WriteAllText(file, "{\"name\":\"A\"}\n{\"name\":\"B\",\"secretsCarried\":\"no\"}\n{\"name\":\"C\",\"color\":\"Mauve\"}\n");
        ConnectionsFile read = await Dispatcher.QueryAsync(new ReadConnectionsFile(file));
        Assert.Equal(2, Assert.Single(read.Faults).Line);
        Assert.Equal((IdentityColor.Emerald, ImportWarning.UnknownColor), (read.Candidates[1].Color, Assert.Single(read.Candidates[1].Warnings)));
    }

    [Fact]
    public async Task A_stopped_export_ends_stopped_with_a_close()
    {
        // The receive call of the browser files module is set up but left pending, so the export
        // waits inside it until the test cancels it.
        var receive = JSInterop.SetupModule(BrowserFiles.Script).Setup<string>("receive", _ => true);
        ProjectEntry billing = await Dispatcher.SendAsync(new AddProject("Billing"));
        var actions = Render<ConnectionActions>();
        await actions.InvokeAsync(() => actions.Instance.Export([billing]));
        await actions.InvokeAsync(() => actions.Find("[data-action=export]").Click());
        actions.WaitForAssertion(() => Assert.Single(receive.Invocations));
        // Stop is clicked while receive is still pending.
        await actions.WaitForElement("[data-action=stop]").ClickAsync(new());
        // As the page's runtime gives up a call whose token is cancelled.
        await actions.InvokeAsync(receive.SetCanceled);
        // The cancelled call ends the transfer as stopped rather than failed, and a Close button
        // remains.
        actions.WaitForAssertion(() => Assert.Equal("TransferDialog_Stopped", actions.Find(".transfer-summary").GetAttribute("data-detail")));
        Assert.Single(actions.FindAll("[data-action=close]"));
    }

    [Fact]
    public async Task A_failed_export_names_the_file_and_the_reason()
    {
        ProjectEntry billing = await Dispatcher.SendAsync(new AddProject("Billing"));
        var actions = Render<ConnectionActions>();
        await actions.InvokeAsync(() => actions.Instance.Export([billing]));
        // The projects store file is overwritten with non-JSON after the dialog opens, and the
        // export that then runs fails.
        File.WriteAllText(Path.Combine(DataFolder, ProjectsStore.FileName), "not json");
        await actions.InvokeAsync(() => actions.Find("[data-action=export]").Click());
        actions.WaitForElement(".transfer-summary");
        // The failure arrives as the only window notification and names connections.jsonl.
        var failed = Services.GetRequiredService<WindowNotificationCentre>().Items.Single().Item;
        Assert.Equal(("Could not save connections.jsonl", "The file could not be written."), (failed.Title, failed.Text));
    }
}
