/*
 * Renders the folder dialog against two existing folders, "work" and "later on", and records each
 * submitted name. With no name to rename it creates a folder. It refuses a name taken up to case
 * and surrounding spaces, a name with a slash, and one longer than 60 characters. An accepted name
 * is submitted exactly as typed. When renaming, the current name fills the field and may be
 * submitted unchanged, and a refusal passed back in is shown like the dialog's own.
 */
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Ui.Components.Projects;

namespace Jalronor.Sdk.Desktop.Ui.Tests.Projects;

public sealed class ProjectFolderDialogTests : ProjectsContext
{
    private readonly List<string> _submitted = [];

    /// <summary>
    /// renaming null means a new folder; otherwise it names the folder being renamed.
    /// </summary>
    private IRenderedComponent<ProjectFolderDialog> RenderTheDialog(string? renaming = null) =>
        Render<ProjectFolderDialog>(ps => ps
            .Add(p => p.Folders, new HashSet<string> { "work", "later on" })
            .Add(p => p.Renaming, renaming)
            .Add(p => p.OnSubmit, _submitted.Add));

    [Fact]
    public void Creates_a_folder_under_the_name_as_written_and_refuses_one_taken_or_unfit()
    {
        IRenderedComponent<ProjectFolderDialog> dialog = RenderTheDialog();
        Assert.Equal("New folder", dialog.Find(".dialog-title").TextContent);

        // The leading spaces and the capital L still match the existing "later on".
        dialog.Find("input").Input("  Later on");
        // The refusal may not be in the first render after the input, so the check retries.
        dialog.WaitForAssertion(() =>
        {
            Assert.Equal("FolderNotEmpty", dialog.Find("input").GetAttribute("data-refusal"));
            Assert.Contains("already exists", dialog.Find(".text-field-error").TextContent);
        });

        dialog.Find("input").Input("a/b");
        dialog.WaitForAssertion(() => Assert.Contains("slash", dialog.Find(".text-field-error").TextContent));
        // 61 characters is one over the limit that the message names.
        dialog.Find("input").Input(new string('x', 61));
        dialog.WaitForAssertion(() => Assert.Contains("60", dialog.Find(".text-field-error").TextContent));

        dialog.Find("input").Input(" Home ");
        dialog.Find("[data-action=submit]").Click();
        // " Home " is submitted with its spaces kept; only the check ignored them.
        Assert.Equal(" Home ", Assert.Single(_submitted));
    }

    [Fact]
    public void Renames_a_folder_that_may_keep_its_name_and_shows_the_stores_refusal()
    {
        IRenderedComponent<ProjectFolderDialog> dialog = RenderTheDialog(renaming: "work");
        Assert.Equal("Rename folder", dialog.Find(".dialog-title").TextContent);
        Assert.Equal("work", dialog.Find("input").GetAttribute("value"));

        dialog.Find("[data-action=submit]").Click();
        // "work" is among the taken names, yet keeping the renamed folder's own name is allowed.
        Assert.Equal("work", Assert.Single(_submitted));

        // Sets only the Refusal parameter, as a store answer would come back, and the dialog shows
        // it in the same field.
        dialog.Render(ps => ps.Add(p => p.Refusal, ProjectOrganizeRefusal.NameTooLong));
        Assert.Contains("60", dialog.Find(".text-field-error").TextContent);
        Assert.Equal("NameTooLong", dialog.Find("input").GetAttribute("data-refusal"));
    }
}
