/*
 * Checks the bookkeeping of open scopes with four keyed example projects. Reopening an open key
 * selects it instead of adding it again, and stepping wraps around the ends. Removing the current
 * scope moves the selection to its nearest neighbour, and a replacement takes the old scope's
 * place. The refusal can be taken once, and the Changed event fires 11 times over the whole
 * sequence.
 */
using Jalronor.Sdk.Desktop.Projects;
using Jalronor.Sdk.Desktop.Ui.Components.Shell;
using Jalronor.Sdk.Desktop.Ui.Example.Projects;

namespace Jalronor.Sdk.Desktop.Ui.Tests.MainWindow;

public sealed class OpenScopesTests
{
    /// <summary>
    /// Derives every constructor argument from the key, so distinct keys give distinct scopes; the
    /// key must not be empty, because the range takes its first character.
    /// </summary>
    private static ExampleProject Project(string key) => new(key, key.ToUpperInvariant(), key[..1], IdentityColor.Azure, "");

    [Fact]
    public void Opens_each_scope_once_steps_around_and_comes_to_the_nearest_when_the_current_one_goes()
    {
        var scopes = new OpenScopes<ExampleProject, string>();
        int changes = 0;
        scopes.Changed += () => changes++;
        foreach (string key in new[] { "a", "b", "c", "d" })
        {
            scopes.Open(Project(key));
        }

        // "b" is already open, so the list keeps its four entries and only the selection moves to
        // it.
        scopes.Open(Project("b"));
        Assert.Equal(["a", "b", "c", "d"], scopes.All.Select(scope => scope.Key));
        Assert.Equal("b", scopes.Current.Key);

        // b sits at index 1, and 1 - 2 = -1 wraps around the four scopes to index 3, which is "d".
        scopes.Step(-2);
        Assert.Equal("d", scopes.Current.Key);
        // Remove hands back the scope it took out; "d" was the last and current one, so the
        // selection falls back to its left neighbour "c".
        Assert.Equal("d", scopes.Remove("d").Key);
        Assert.Equal("c", scopes.Current.Key);

        // The replacement takes "a"'s slot at the front and becomes current.
        scopes.Replace("a", Project("e"));
        Assert.Equal(["e", "b", "c"], scopes.All.Select(scope => scope.Key));
        Assert.Equal("e", scopes.Current.Key);
        Assert.True(scopes.Select("c"));
        // RemoveToTheRight answers the scopes it closed; "c" was current, so the selection falls
        // back to "b".
        Assert.Equal(["c"], scopes.RemoveToTheRight("b").Select(scope => scope.Key));
        Assert.Equal("b", scopes.Current.Key);

        scopes.Refuse("no");
        // Taking the refusal clears it, so a second take answers null.
        Assert.Equal("no", scopes.TakeRefusal());
        Assert.Null(scopes.TakeRefusal());
        // RemoveAll answers the two scopes still open, "e" and "b", and leaves no current scope.
        Assert.Equal(2, scopes.RemoveAll().Count);
        Assert.Null(scopes.Current);
        Assert.Equal(11, changes);
    }
}
