using Jalronor.Sdk.Desktop.Sessions;

namespace Jalronor.Sdk.Desktop.Ui.Components.Editor;

/// <summary>
/// The <strong>editor workspace</strong>: the <strong>editor group</strong>s side by side, each one
/// a <strong>tab group</strong> of <strong>any kind of tab</strong>, how they are
/// <strong>split</strong> and which one has the <strong>input</strong>. The application, the
/// operations and the decoration commands of the <strong>studio</strong> <strong>window</strong> all
/// see the editor the same way: as the <strong>focused tab group</strong> — every kind of tab takes
/// part, <strong>and keeps a place, of its own kind</strong> — and the whole of the workspace is
/// what the session saves of it, the same way for all of them. Every movement of the tabs goes
/// through this component, none of it through a tab group still open from a layout not saved.
/// <br />
/// <strong>NOTE:</strong> The <strong>tabs</strong> are <strong>opened templates</strong>: a kind that has
/// them can have the same of them <strong>open</strong> several times. Everything that follows is
/// about what matters from there on, which is how they are told apart: a <strong>identifier</strong>
/// and a <strong>place</strong> each one, a <strong>panel</strong> along with the
/// <strong>selection</strong> and the <strong>movement</strong> of them, all of it <strong>per tab
/// group</strong>, none of it <strong>per kind</strong>. The contract every operation says, <strong>in
/// its documentation</strong>: the <strong>templates</strong> of a kind are those that answer the
/// <strong>same</strong>.
/// </summary>
/// <remarks>
/// The workspace decides the composition, <strong>never</strong> the rendering, which belongs to
/// the editor host this is bound with. The one difference of the
/// <strong>interface</strong> hanging from it applies to all of them the same way.
/// <br />
/// It is <strong>never</strong> <see langword="null"/> and always has at least one group, with
/// the composition decided by the session through <see cref="FromSession"/>. It says
/// <see cref="Changed"/> after every modification of the composition, the one that restores
/// the layout saved.
/// </remarks>
public sealed class EditorWorkspace<TTab> where TTab : class, IEditorTab
{
    /// <summary>The lower limit of the split, between <c>0</c> and <c>1</c>.</summary>
    public const double MinimumSplit = 0.2;

    /// <summary>The upper limit of the split, between <c>0</c> and <c>1</c>.</summary>
    public const double MaximumSplit = 0.8;

    /// <summary>The split of an editor split in half.</summary>
    public const double DefaultSplit = 0.5;

    /// <summary>The identifier of the next <strong>editor group</strong> to be opened in the <strong>instance</strong>.</summary>
    private int _next;

    /// <summary>The identifier of the next <strong>panel</strong> taken by a tab, shared by every editor group.</summary>
    private int _nextPanel;

    /// <summary>The editor groups side by side, the focused one indicated by <see cref="FocusedGroup"/>.</summary>
    private readonly List<EditorWorkspaceGroup<TTab>> _groups = [];

    /// <summary>Whether the <strong>tool window</strong> hanging from the editor is open.</summary>
    private bool _toolWindowOpen = true;

    /// <summary>Creates the workspace with one empty editor group focused and no split defined.</summary>
    public EditorWorkspace() => _groups.Add(NewGroup());

    /// <summary>Raised after every modification of the composition above, the one that restores the layout saved.</summary>
    public event EventHandler? Changed;

    /// <summary>The editor groups side by side, always at least one.</summary>
    public IReadOnlyList<EditorWorkspaceGroup<TTab>> Groups => _groups;

    /// <summary>The index of the focused <strong>editor group</strong>, the one with the tabs the decoration commands see.</summary>
    public int FocusedGroup { get; private set; }

    /// <summary>The focused <strong>editor group</strong>, the one with the <strong>input</strong> — its selected tab being the <strong>focused tab</strong>.</summary>
    public EditorWorkspaceGroup<TTab> Focused => _groups[FocusedGroup];

    /// <summary>How the two editor groups are split, a meaningless value while there's just one.</summary>
    public EditorSplitOrientation Orientation { get; private set; }

    /// <summary>The split between the two editor groups, the fraction given to the first one, always between <see cref="MinimumSplit"/> and <see cref="MaximumSplit"/>.</summary>
    public double SplitFraction { get; private set; } = DefaultSplit;

    /// <summary>Whether there are more than one.</summary>
    public bool IsSplit => _groups.Count > 1;

    /// <summary>Whether the <strong>editor</strong> has no tabs, whatever their kind.</summary>
    public bool IsEmpty
    {
        get
        {
            // An editor counts as empty only when every group has no tabs; a single tab in either
            // group makes it not empty.
            foreach (var item in _groups)
            {
                if (item.Tabs.Count > 0)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>Open the <strong>tab</strong> and focus it, in the <strong>editor group</strong> that had the input.</summary>
    /// <param name="tab">The <strong>tab</strong> to open, as it is.</param>
    public void Open(TTab tab)
    {
        ArgumentNullException.ThrowIfNull(tab);
        // Focused.Open answers false when the tab is already there and already selected, so
        // reopening the tab that shows raises no event.
        Tell(Focused.Open(tab));
    }

    /// <summary>Replace the <strong>tab</strong> whose identifier is <paramref name="key"/> with the one given — the decoration-only change — wherever it is open, its place and its focus unchanged wherever they are.</summary>
    /// <param name="key">The identifier of the tab to replace.</param>
    /// <param name="tab">The tab replacing it.</param>
    public void Replace(string key, TTab tab)
    {
        ArgumentNullException.ThrowIfNull(key);
        ArgumentNullException.ThrowIfNull(tab);

        var changed = false;
        // Every group is walked because Split can leave the same tab open in both groups, and both
        // must be replaced.
        foreach (var item in _groups)
        {
            changed |= item.Replace(key, tab);
        }

        // The non-short-circuit | always runs DropEmpty, which matters because a group's Replace
        // closes the tab when the new key is already taken there, and that can leave the group
        // empty.
        Tell(DropEmpty() | changed);
    }

    /// <summary>Close the tab whose identifier is <paramref name="key"/>.</summary>
    /// <param name="key">The identifier of the tab to close.</param>
    public void Close(string key)
    {
        ArgumentNullException.ThrowIfNull(key);
        // Only the focused group is searched, so a tab with the same key in the other group stays
        // open. DropEmpty runs whether or not anything closed.
        Tell(Focused.Close(key) | DropEmpty());
    }

    /// <summary>Close the tabs answering the given criterion <strong>per editor group</strong>, each one at the group that has it.</summary>
    /// <param name="which">The criterion of the tabs to close.</param>
    public void CloseWhere(Func<TTab, bool> which)
    {
        ArgumentNullException.ThrowIfNull(which);

        var changed = false;
        // Unlike Close, this reaches both groups, each closing its own matching tabs.
        foreach (var item in _groups)
        {
            changed |= item.CloseWhere(which);
        }

        Tell(DropEmpty() | changed);
    }

    /// <summary>Close every tab but the one whose identifier is <paramref name="key"/>, in the focused editor group, keeping that one as it is.</summary>
    /// <param name="key">The identifier of the <strong>tab</strong> to keep in the <strong>focused editor group</strong>. <strong>Note</strong>: If not found, none is closed.</param>
    public void CloseOthers(string key)
    {
        ArgumentNullException.ThrowIfNull(key);

        var group = Focused;
        // Without this check the filter below would close every tab of the group, since no tab
        // matches a key the group does not have.
        if (group.IndexOf(key) < 0)
        {
            return;
        }

        // No DropEmpty is needed, because the kept tab stays and the group is never left empty.
        // Select makes the kept tab the selected one, and both sides of | are evaluated.
        Tell(group.CloseWhere(tab => tab.Key != key) | group.Select(key));
    }

    /// <summary>Close every tab in the focused editor group, provided it has the tab whose identifier is <paramref name="key"/>.</summary>
    /// <param name="key">The identifier of a <strong>tab</strong> of the <strong>focused editor group</strong>. <strong>Note</strong>: If not found, none is closed.</param>
    public void CloseAll(string key)
    {
        ArgumentNullException.ThrowIfNull(key);

        var group = Focused;
        // The key only gates the action; once it is found, every tab goes. With a split the
        // emptied group is dropped. Without one, the single group stays with no tabs, so there is
        // still at least one group.
        if (group.IndexOf(key) < 0)
        {
            return;
        }

        Tell(group.CloseWhere(_ => true) | DropEmpty());
    }

    /// <summary>Close every tab to the right of the one whose identifier is <paramref name="key"/>, in the focused editor group, not that one.</summary>
    /// <param name="key">The identifier of the <strong>tab</strong> whose right side is to be closed in the <strong>focused editor group</strong>. <strong>Note</strong>: If not found, none is closed.</param>
    public void CloseToTheRight(string key)
    {
        ArgumentNullException.ThrowIfNull(key);

        var group = Focused;
        var index = group.IndexOf(key);
        if (index < 0)
        {
            return;
        }

        // The set holds the exact instances to the right by reference, so a tab type that
        // overrides Equals cannot make a tab left of the key count as one of them.
        var right = new HashSet<TTab>(ReferenceEqualityComparer.Instance);

        for (var i = index + 1; i < group.Tabs.Count; i++)
        {
            right.Add(group.Tabs[i]);
        }

        // The selection is read before closing, because Close moves it to a neighbour. Example:
        // with tabs A B C D, key B and D selected, C and D close and B becomes selected.
        var selected = group.SelectedTab;
        var changed = selected is not null && right.Contains(selected);

        var closed = group.CloseWhere(right.Contains);

        // No DropEmpty is needed: the tab at the key stays, so the group keeps at least one tab.
        Tell((changed && group.Select(key)) | closed);
    }

    /// <summary>Move the tab whose identifier is <paramref name="key"/> to <paramref name="index"/>, at the place it has or at the end.</summary>
    /// <param name="key">The identifier of the tab to move in the <strong>focused editor group</strong>.</param>
    /// <param name="index">The place it gets, clamped between 0 and the last — its index being the place here.</param>
    public void Move(string key, int index)
    {
        ArgumentNullException.ThrowIfNull(key);
        // The index is a final position, clamped by the group's Move.
        Tell(Focused.Move(key, index));
    }

    /// <summary>Split the editor with its editor groups side by side, showing the tab with the <strong>identifier</strong> on both.</summary>
    /// <param name="key">The identifier of the tab, it's the one to be shown the same way on the other side.</param>
    public void SplitRight(string key) => Split(key, EditorSplitOrientation.SideBySide);

    /// <summary>Split the editor with its editor groups one above the other, showing the tab with the <strong>identifier</strong> on both.</summary>
    /// <param name="key">The identifier of the tab, it's the one to be shown the same way on the other side.</param>
    public void SplitDown(string key) => Split(key, EditorSplitOrientation.Down);

    /// <summary>Move the tab whose identifier is <paramref name="key"/> to the <strong>end</strong> of the <strong>other editor group</strong>, focus and selection included.</summary>
    /// <param name="key">The identifier of the tab to move. <strong>Note</strong>: If not found, nothing is moved.</param>
    public void MoveToOtherGroup(string key)
        => MoveToOther(key, static (to, tab) => to.Open(tab));

    /// <summary>Move the tab whose identifier is <paramref name="key"/> to <paramref name="index"/> in the <strong>other editor group</strong>, focus and selection included.</summary>
    /// <param name="key">The identifier of the tab to move. <strong>Note</strong>: If not found, nothing is moved.</param>
    /// <param name="index">The place it gets in the other group, clamped between 0 and its tabs.</param>
    public void MoveToOtherGroup(string key, int index)
        => MoveToOther(key, (to, tab) => to.Insert(tab, index));

    /// <summary>Focus the editor group at <paramref name="group"/>, the one going to have the input.</summary>
    /// <param name="group">The index of the editor group to focus, nothing is done when it's the one that already has it or there isn't one at it.</param>
    public void Focus(int group)
    {
        // An out-of-range index, or the group that already has focus, changes nothing and raises
        // no event.
        if (group < 0 || group >= _groups.Count || group == FocusedGroup)
        {
            return;
        }

        FocusedGroup = group;
        Tell(true);
    }

    /// <summary>Ungroup the editor group the group ready to be closed, every tab of both the content of the one with the input, focus and selection included.</summary>
    public void Unsplit()
    {
        if (!IsSplit)
        {
            return;
        }

        var target = _groups[0];
        // The selection is taken from the focused group before merging, so the tab that showed in
        // the group with the input still shows afterwards.
        var selected = Focused.Selected;

        // The second group's tabs go after the first's. Reset skips a key already present, so a
        // tab open on both sides after Split keeps its place and panel from the first group, while
        // tabs found only in the second get new panel ids.
        target.Reset([.. target.Tabs, .. _groups[1].Tabs], selected);

        _groups.RemoveAt(1);
        // Only index 0 remains after the removal.
        FocusedGroup = 0;

        Tell(true);
    }

    /// <summary>Set the split between the editor groups, the fraction given to the first one, with its limits, but the one of the half.</summary>
    /// <param name="fraction">The fraction to be given to the first editor group, clamped between <see cref="MinimumSplit"/> and <see cref="MaximumSplit"/> — anything not a number meaning their half.</param>
    public void ResizeSplit(double fraction)
    {
        // Math.Clamp would pass NaN through unchanged, so NaN is mapped to the half first.
        // Infinities clamp to the limits. Example: 0.95 gives 0.8 and 0.1 gives 0.2.
        var clamped = double.IsNaN(fraction)
            ? DefaultSplit
            : Math.Clamp(fraction, MinimumSplit, MaximumSplit);

        // A value that clamps to the current one raises no event; for example, 0.9 followed by
        // 0.95 both land on 0.8.
        if (clamped.Equals(SplitFraction))
        {
            return;
        }

        SplitFraction = clamped;
        Tell(true);
    }

    /// <summary>Take the state of the editor to save it in the <strong>workspace</strong>.</summary>
    /// <returns>The editor as the <strong>session</strong> keeps it.</returns>
    public EditorSession<TTab> ToSession()
    {
        var groups = new EditorTabGroup<TTab>[_groups.Count];
        for (int i = 0; i < groups.Length; i++)
        {
            var group = _groups[i];
            // Each group is saved as its tabs in order plus its selected key. Panel ids and
            // SplitFraction are not handed over, so a restore keeps the current fraction.
            groups[i] = EditorTabGroup<TTab>.Of(group.Tabs, group.Selected);
        }

        return EditorSession<TTab>.Of(
            groups,
            FocusedGroup,
            Orientation,
            _toolWindowOpen
        );
    }

    /// <summary>Restore the state of the editor as the workspace saved it out.</summary>
    /// <param name="session">The editor the <strong>session</strong> keeps, its groups the same way it does: in the orientation of the composition.</param>
    /// <exception cref="ArgumentNullException"><paramref name="session"/> is null.</exception>
    public void FromSession(EditorSession<TTab> session)
    {
        ArgumentNullException.ThrowIfNull(session);

        _groups.Clear();
        // Group ids restart from 0 for the restored groups. The panel counter, captured by every
        // group NewGroup creates, is not reset, so panel ids never repeat within the instance.
        _next = 0;
        foreach (var item in session.Groups)
        {
            // A new group starts with no panels, so Reset gives every restored tab a fresh panel
            // id.
            var group = NewGroup();
            group.Reset(item.Tabs, item.Selected);

            _groups.Add(group);
        }

        // A saved focus beyond the restored groups is clamped into them; for example, focus 3 with
        // two groups becomes 1.
        FocusedGroup = Math.Clamp(session.FocusedGroup, 0, _groups.Count - 1);
        Orientation = session.Orientation;
        _toolWindowOpen = session.ToolWindowOpen;

        Tell(true);
    }

    /// <summary>Split the editor by opening the tab whose identifier is <paramref name="key"/> in the other editor group too, in the <strong>orientation</strong> given.</summary>
    /// <param name="key">The identifier of the tab to open in the other editor group, nothing is done when it is not found.</param>
    /// <param name="orientation">The orientation of the split.</param>
    private void Split(string key, EditorSplitOrientation orientation)
    {
        ArgumentNullException.ThrowIfNull(key);

        var from = Focused;
        var index = from.IndexOf(key);
        if (index < 0)
        {
            return;
        }

        // A second group is added only while there is one. With two groups, their indices are 0
        // and 1, and 1 - FocusedGroup is the other group.
        if (!IsSplit)
        {
            _groups.Add(NewGroup());
        }

        var to = _groups[1 - FocusedGroup];
        // The same instance is opened in both groups. If the other group already has it, it is
        // only selected there.
        to.Open(from.Tabs[index]);

        // Focus follows the tab to the other group.
        FocusedGroup = _groups.IndexOf(to);
        Orientation = orientation;

        Tell(true);
    }

    /// <summary>Move the tab whose identifier is <paramref name="key"/> to the other editor group with <paramref name="put"/>, focus and selection included.</summary>
    /// <param name="key">The identifier of the <strong>tab</strong> to move.</param>
    /// <param name="put">How it is put into the other editor group, at the end of it or at a place in it.</param>
    private void MoveToOther(string key, Action<EditorWorkspaceGroup<TTab>, TTab> put)
    {
        ArgumentNullException.ThrowIfNull(key);

        var from = Focused;

        // NOTE: With no split, or no tab at the key, there's nothing to move.
        var index = from.IndexOf(key);
        // Both checks come before anything changes, so a missing key or an editor with no split
        // raises no event.
        if (!IsSplit || index < 0)
        {
            return;
        }

        var to = _groups[1 - FocusedGroup];

        var tab = from.Tabs[index];
        // Closing releases the tab's panel in this group. The receiving group gives the tab its
        // own panel unless it already holds that key.
        from.Close(key);

        put(to, tab);

        // Focus is set before DropEmpty. If the source group empties and is dropped, DropEmpty
        // resets focus to 0, which is then the receiving group.
        FocusedGroup = _groups.IndexOf(to);
        DropEmpty();

        Tell(true);
    }

    /// <summary>Drop the editor group left with no tabs — of whatever kind of them — and fall back into a single one, giving the input to the first one.</summary>
    /// <returns><see langword="true"/> in case an editor group has been dropped; otherwise, <see langword="false"/>.</returns>
    private bool DropEmpty()
    {
        // A group is dropped only when the editor is split, so the last group always survives,
        // even with no tabs.
        var empty = IsSplit
            ? _groups.Find(group => group.Tabs.Count == 0)
            : null;

        if (empty is null)
        {
            return false;
        }

        _groups.Remove(empty);
        // After a removal only one group is left, at index 0.
        FocusedGroup = 0;

        return true;
    }

    /// <summary>Tell the <see cref="Changed"/> event, in case the composition has changed at all.</summary>
    /// <param name="changed">Going to be told when it's <see langword="true"/>, nothing at all otherwise — a modification clamped into what it was, say.</param>
    private void Tell(bool changed)
    {
        if (changed)
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Create an editor group, a group not showing on screen yet nor having been through the layout saved.</summary>
    /// <returns>An editor group with identifier and no tabs, taking its panels from the workspace.</returns>
    private EditorWorkspaceGroup<TTab> NewGroup() => new(() => _nextPanel++) { Id = _next++ };
}
