namespace Jalronor.Sdk.Desktop.Ui.Components.Editor;

/// <summary>
/// One of the <strong>editor group</strong>s the <strong>editor</strong> is split into: a
/// <strong>tab group</strong> of <strong>any kind of tab</strong>, tabs opposing each other through
/// the <strong>identifier</strong> of one of them and only one of them — the
/// <strong>selected</strong> one, the one showing — at a time. It's where the tabs <strong>live</strong>,
/// none of that once opened anywhere else, the <strong>editor workspace</strong> in front: the
/// movement of them and their saving as a <strong>session</strong>, the one that restores the
/// whole the same way for all of kinds. A kind with <strong>templates</strong> has the same of them
/// open several times, each one its own tab — its identifier and its <strong>place</strong> its own
/// too, all of it per group, none of it per kind.
/// </summary>
/// <remarks>
/// It's <strong>created</strong> by the workspace of the <strong>application</strong> while it's
/// compased, with the next <strong>identifier</strong> already given by then; its initial
/// <strong>state</strong> comes from <see cref="EditorWorkspace{TTab}.FromSession"/> before
/// anything is shown by then, and whatever is not done to the tab groups is done from outside it —
/// the <strong>application</strong> — every
/// one of those <strong>operations</strong> saying <strong>itself</strong> this
/// <strong>editor group</strong> is the <strong>focused</strong> one or not. It's never
/// <see langword="null"/>, always knowing which tab is the
/// <see cref="Selected"/> one and where each one is in the order of them.
/// </remarks>
public sealed class EditorWorkspaceGroup<TTab> where TTab : class, IEditorTab
{
    /// <summary>
    /// Supplies panel ids from the workspace's counter, which every group shares.
    /// </summary>
    private readonly Func<int> _nextPanel;

    /// <summary>
    /// Cache from key to position. Null means stale, so every change to the order of _tabs must set
    /// it to null, and the next IndexOf then rebuilds it.
    /// </summary>
    private Dictionary<string, int>? _places;

    private readonly List<TTab> _tabs = [];

    /// <summary>
    /// Holds one entry per open tab, mapping its key to its panel id, with ordinal keys as in the
    /// cache.
    /// </summary>
    private readonly Dictionary<string, int> _panels = new(StringComparer.Ordinal);

    internal EditorWorkspaceGroup(Func<int> nextPanel)
    {
        _nextPanel = nextPanel;
    }

    /// <summary>What the <strong>group</strong> is called, out of the ones open before it.</summary>
    public required int Id { get; init; }

    /// <summary>The tabs of the group, in the order of them.</summary>
    public IReadOnlyList<TTab> Tabs => _tabs;

    /// <summary>The <strong>identifier</strong> of the tab the editor group focuses on, <see langword="null"/> when it has none.</summary>
    public string? Selected { get; private set; }

    /// <summary>The tab the group focuses on, out of <see cref="Tabs"/>, <see langword="null"/> when it has none.</summary>
    public TTab? SelectedTab
    {
        get
        {
            // The tab is resolved through its key, so this is null both when nothing is selected
            // and when the selected key is no longer among the tabs.
            var at = IndexOf(Selected);
            return at < 0
                ? null
                : _tabs[at];
        }
    }

    /// <summary>
    /// The index of the tab with the <paramref name="key"/> identifier and the one display it
    /// languages as, <strong>out of its group</strong>, <strong>-1</strong> when it has no
    /// tab <strong>with it</strong>.
    /// </summary>
    /// <param name="key">The identifier of the tab to be located.</param>
    /// <returns>The index of the tab in <see cref="Tabs"/>, or <strong>-1</strong>.</returns>
    public int IndexOf(string? key)
    {
        if (key is null)
        {
            // A null key finds nothing, which is what Selected holds when the group has no tabs.
            return -1;
        }

        if (this._places is null)
        {
            this._places = new Dictionary<string, int>(_tabs.Count, StringComparer.Ordinal);
            for (int i = 0; i < _tabs.Count; i++)
            {
                // If two tabs ever share a key, TryAdd keeps the first position.
                this._places.TryAdd(_tabs[i].Key, i);
            }
        }

        return this._places.TryGetValue(key, out int value)
            ? value
            : -1;
    }

    /// <summary>
    /// The identifier of the panel hanging from the tab of the group at the
    /// <paramref name="key"/>.
    /// </summary>
    /// <param name="key">The identifier of the tab at issue, open in the group at the time.</param>
    /// <returns>The panel of the tab.</returns>
    internal int PanelOf(string key) => _panels[key];

    /// <summary>
    /// <strong>Open</strong> the tab — its kind does not matter — and focus it, appending the tab
    /// when it isn't there yet and focussing it whether it was or was not already there, doing
    /// nothing when it is there and was focused already — and whether that is so here.
    /// </summary>
    /// <param name="tab">The tab to show the same way next time too.</param>
    internal bool Open(TTab tab)
    {
        bool appended = IndexOf(tab.Key) < 0;

        if (appended)
        {
            _tabs.Add(tab);
            _places = null;

            // A panel id is taken only for a newly added tab; reopening a tab keeps the id it has.
            _panels[tab.Key] = _nextPanel();
        }

        // Select is called first so that it always runs. With appended on the left of ||, a new
        // tab would be added without being selected.
        return Select(tab.Key) || appended;
    }

    /// <summary>
    /// The place the tab with the <paramref name="key"/> identifier has — it has one
    /// already or not, and this <strong>group</strong> does not matter — <paramref name="index"/> clamped into
    /// it, the index in the group it has then in the <strong>editor</strong> otherwise, the active
    /// ones with it shifting back then out of the way of the tab taking the one at the key.
    /// </summary>
    /// <param name="key">The identifier of the tab whose place is asked for.</param>
    /// <param name="index">The place it's asked to take.</param>
    /// <returns>The index the tab takes in <see cref="Tabs"/>.</returns>
    internal int PlaceOf(string key, int index)
    {
        int at = IndexOf(key);

        // NOTE: The one already there counts among them, so out of the group or out
        // of the editor the last one to have is one less when it isn't there yet.
        int last = at < 0
            ? _tabs.Count
            : _tabs.Count - 1;

        return Math.Clamp(
            at >= 0 && at < index
                ? index - 1
                : index,
            0,
            last
        );
    }

    /// <summary>
    /// The place a tab takes when put at the <paramref name="place"/> container of this
    /// <strong>group</strong>, whether it has one already or not, while its drag still runs and the
    /// host sets it with <see cref="Insert"/> only once it's done — at <see cref="PlaceOf"/>'s
    /// shift, next to the tab going to show where it lands.
    /// </summary>
    /// <param name="key">The identifier of the tab whose place is asked for.</param>
    /// <param name="place">The place it's asked to take, clamped into this group.</param>
    /// <returns>The index the tab takes in <see cref="Tabs"/>.</returns>
    internal int IndexOfPlace(string key, int place)
    {
        // This is the inverse of PlaceOf: it turns a final position into the index before removal.
        // Example: in A B C D, A at final place 2 gives 3, and PlaceOf("A", 3) gives 2 back.
        int at = IndexOf(key);
        int last = at < 0
            ? _tabs.Count
            : _tabs.Count - 1;

        int clamped = Math.Clamp(place, 0, last);

        if (at < 0 || at > clamped)
        {
            return clamped;
        }

        return clamped + 1;
    }

    /// <summary>
    /// Insert the tab at and focus it, at the place <see cref="PlaceOf"/> gives it, otherwise the
    /// end of the group, the focus always moving with it and its panel taken when it is one coming
    /// from outside of it — moves go through <see cref="Move"/>.
    /// </summary>
    /// <param name="tab">The tab to insert.</param>
    /// <param name="index">The index the tab is asked to take.</param>
    internal void Insert(TTab tab, int index)
    {
        // Computed before the removal below, since PlaceOf already allows for it.
        int to = PlaceOf(tab.Key, index);
        int at = IndexOf(tab.Key);

        // NOTE: One of then is moved there as it is, no close and
        // reopen of it, its panel coming along with it.
        if (at >= 0)
        {
            // The instance already in the group is the one moved, and its panel id is kept; the
            // instance passed in is not stored.
            var moved = _tabs[at];

            _tabs.RemoveAt(at);
            _tabs.Insert(to, moved);
        }
        else
        {
            _tabs.Insert(to, tab);
            _panels[tab.Key] = _nextPanel();
        }

        _places = null;
        // Selection always moves to the inserted tab. The method returns nothing, so callers count
        // it as a change.
        Selected = tab.Key;
    }

    /// <summary>
    /// Focus the tab with the <paramref name="key"/> identifier, the one display it languages as —
    /// doing nothing when it is not a tab of this <strong>group</strong> or is the one focused
    /// already, and whether something has come of it.
    /// </summary>
    /// <param name="key">The identifier of the tab to focus.</param>
    /// <returns>Whether the focussing changed anything.</returns>
    internal bool Select(string key)
    {
        // Uses an ordinal comparison, matching the cache and the panel map.
        if (IndexOf(key) < 0
            || string.Equals(Selected, key, StringComparison.Ordinal))
        {
            return false;
        }

        Selected = key;
        return true;
    }

    /// <summary>
    /// Close the tab with the <paramref name="key"/> identifier, the one display it languages as,
    /// doing nothing when it is not a tab of this <strong>group</strong> — and whether the
    /// closing does it — falling back into the
    /// one at its left when it was <strong>selected</strong> one.
    /// </summary>
    /// <param name="key">The identifier of the tab to close.</param>
    /// <returns>In case of there have been tab to close.</returns>
    internal bool Close(string key)
    {
        int at = IndexOf(key);
        if (at < 0)
        {
            return false;
        }

        _tabs.RemoveAt(at);
        _places = null;
        // The tab's panel id is released with it.
        _panels.Remove(key);

        // Example: in A B C with B selected, closing B selects A. Closing A while it is selected
        // selects B, now the first tab.
        if (string.Equals(Selected, key, StringComparison.Ordinal))
        {
            // NOTE: The one at its left, or the one at its right when those are not there anymore,
            // none at all when it was the last one.
            Selected = _tabs.Count == 0
                ? null
                : _tabs[Math.Max(at - 1, 0)].Key;
        }

        return true;
    }

    /// <summary>
    /// Close <strong>every</strong> tab the criterion holds — <strong>none</strong> told of closed when nothing comes of it.
    /// </summary>
    /// <returns>Whether any tab has been closed after the criterion given.</returns>
    internal bool CloseWhere(Func<TTab, bool> which)
    {
        var changed = false;
        var all = new List<TTab>();

        // NOTE: Collected first, `Close` changing the list while it would be walked.
        foreach (var tab in _tabs)
        {
            if (which(tab))
            {
                all.Add(tab);
            }
        }

        foreach (var tab in all)
        {
            // Closing by key applies the fallback selection each time a selected tab is closed.
            changed |= Close(tab.Key);
        }

        return changed;
    }

    /// <summary>
    /// Move the tab with the <paramref name="key"/> identifier, the one display it languages as,
    /// to the <paramref name="index"/> container of the group.
    /// </summary>
    /// <param name="key">The identifier of the tab to move.</param>
    /// <param name="index">Where the tab is asked to go to in the group, clamped back inside of it.</param>
    /// <returns>In case of something done with to the tabs of the group.</returns>
    internal bool Move(string key, int index)
    {
        int at = IndexOf(key);
        if (at < 0)
        {
            return false;
        }

        // Here the index is the final position, unlike in PlaceOf. Example: in A B C, moving A to
        // 9 clamps to 2, giving B C A. The selection is untouched.
        int to = Math.Clamp(index, 0, _tabs.Count - 1);
        if (to == at)
        {
            return false;
        }

        var tab = _tabs[at];

        _tabs.RemoveAt(at);
        _tabs.Insert(to, tab);

        _places = null;
        return true;
    }

    /// <summary>
    /// Replace the tab with the <paramref name="key"/> identifier with the one given as it's to be
    /// — the decoration-only change the <strong>application</strong> asks of a <strong>
    /// tab</strong> — its place and its focus unchanged the same way, nothing done when it's none
    /// here — see <see cref="Close"/>.
    /// </summary>
    /// <param name="key">The identifier of the tab to replace.</param>
    /// <param name="tab">The tab to take its place.</param>
    internal bool Replace(string key, TTab tab)
    {
        int at = IndexOf(key);
        if (at < 0)
        {
            return false;
        }

        // NOTE: A different identifier taken by another one already is both at the
        // same time then, the one at the place with its panel, out of the one not
        // to be here anymore.
        if (!string.Equals(key, tab.Key, StringComparison.Ordinal)
            && IndexOf(tab.Key) >= 0)
        {
            // The tab that already holds the new key keeps its place and panel. The old tab is
            // only closed, which still counts as a change.
            return Close(key);
        }

        _tabs[at] = tab;
        _places = null;

        // The panel is read before the old key is removed, so it carries over to the new key, even
        // when both keys are the same.
        int panel = _panels[key];

        _panels.Remove(key);
        _panels[tab.Key] = panel;

        if (string.Equals(Selected, key, StringComparison.Ordinal))
        {
            Selected = tab.Key;
        }

        return true;
    }

    /// <summary>
    /// Restore the line up of the group as the editor had it saved and the one the editor needs at
    /// <paramref name="selected"/> — meaningless when it is not one of the tabs — the one
    /// in that <strong>identifier</strong>, the first one otherwise.
    /// </summary>
    /// <param name="tabs">The tabs to put into the group, only those not already it — with no duplicates then.</param>
    /// <param name="selected">The identifier of the <see cref="SelectedTab"/> tab, the first of the ones given when it is not one of them.</param>
    internal void Reset(
        IEnumerable<TTab> tabs,
        string? selected
    )
    {
        // Panel ids are copied before clearing, so tabs already in the group keep theirs and any
        // others draw a new one.
        Dictionary<string, int> panels = new(_panels, StringComparer.Ordinal);

        _tabs.Clear();
        _places = null;
        _panels.Clear();
        foreach (var item in tabs)
        {
            // Duplicate keys in the input are skipped, and the first occurrence keeps its place.
            if (IndexOf(item.Key) >= 0)
            {
                continue;
            }

            _tabs.Add(item);
            // Needed so the next IndexOf sees the tab just added; otherwise a later duplicate in
            // the input would not be found.
            _places = null;

            _panels[item.Key] = panels.TryGetValue(item.Key, out int panel)
                ? panel
                : _nextPanel();
        }

        // Falls back to the first tab when the key is null or absent, and to null when no tabs
        // were given.
        Selected = IndexOf(selected) >= 0
            ? selected
            : _tabs.Count > 0
                ? _tabs[0].Key
                : null;
    }
}
