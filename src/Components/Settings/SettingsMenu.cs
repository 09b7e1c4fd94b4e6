/*
 * Renders a settings button, in header or toolbar style, that toggles a popup with two entries:
 * one opens the settings window through the shared SettingsOpening service, and the other shows an
 * about dialog. Three flags drive the rendering: _open shows the popup, _about shows the dialog,
 * and _giveFocusBack asks the next render to move focus back to the button. Dismissing the popup
 * or closing the dialog sets that last flag; choosing an entry does not.
 */
using Jalronor.Sdk.Desktop.Ui.Components.About;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Primitives.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;

namespace Jalronor.Sdk.Desktop.Ui.Components.Settings;

public sealed class SettingsMenu : ComponentBase
{
    const string TheSettings = "settings";
    const string TheAbout = "about";

    HeaderButton? _header;
    ToolbarButton? _toolbar;
    bool _open, _about, _giveFocusBack;

    [Parameter] public bool InHeader { get; set; }
    [Parameter, EditorRequired] public required string Product { get; set; }
    [Parameter, EditorRequired] public required string Logo { get; set; }
    [Parameter] public string? Version { get; set; }
    [Inject] SettingsOpening Settings { get; set; } = null!;
    [Inject] IStringLocalizer<SettingsMenu> Text { get; set; } = null!;

    /// <summary>
    /// Each instance gets its own id, so the popup anchors to this menu's span even when several
    /// menus are on one page; the N format drops the hyphens.
    /// </summary>
    readonly string _id = $"settings-menu-{Guid.NewGuid():N}";

    /// <summary>
    /// Built anew on each read, so the labels use the localizer and Product as they are at render
    /// time; the settings entry shows a Command plus comma shortcut.
    /// </summary>
    IReadOnlyList<PopupCell> Cells =>
    [
        new PopupLine { Key = TheSettings, Label = Text["SettingsMenu_Settings"], Shortcut = new() { Key = ",", Command = true } },
        new PopupLine { Key = TheAbout, Label = Text["SettingsMenu_About", Product] },
    ];

    /// <summary>
    /// Focus moves here, after a render, because the button has to be on the page before it can
    /// take focus.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The flag is cleared before awaiting, so a render that happens during the await does not
        // focus the button a second time.
        if (!_giveFocusBack) return;
        _giveFocusBack = false;

        if (_header is not null) await _header.FocusAsync();
        else if (_toolbar is not null) await _toolbar.FocusAsync();
    }

    /// <summary>
    /// A click while the popup is open goes through Dismiss, so focus returns to the button; a
    /// click while it is closed only opens it.
    /// </summary>
    void Toggle()
    {
        if (_open)
        {
            Dismiss();
            return;
        }

        _open = true;
    }

    /// <summary>
    /// Closes the popup without setting _giveFocusBack; a key that matches neither entry just
    /// closes it.
    /// </summary>
    void Choose(string key)
    {
        _open = false;

        if (key == TheSettings) Settings.Open();
        else if (key == TheAbout) _about = true;
    }

    void CloseAbout()
    {
        _about = false;
        _giveFocusBack = true;
    }

    /// <summary>
    /// The guard stops a close event on an already closed popup from pulling focus back to the
    /// button.
    /// </summary>
    void Dismiss()
    {
        if (!_open) return;
        _open = false;
        _giveFocusBack = true;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "settings-menu");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "id", _id);
        builder.AddAttribute(4, "class", "settings-menu-anchor");
        if (InHeader)
        {
            builder.OpenComponent<HeaderButton>(5);
            builder.AddComponentParameter(6, "Icon", "general/settings@20x20");
            builder.AddComponentParameter(7, "Label", Text["SettingsMenu_Label"].Value);
            // Only the header button is told whether the popup is expanded; the toolbar branch
            // passes no such parameter.
            builder.AddComponentParameter(8, "Expanded", _open);
            builder.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create(this, Toggle));
            // Keeps the rendered button instance so OnAfterRenderAsync can focus it; the toolbar
            // branch keeps its own field the same way.
            builder.AddComponentReferenceCapture(10, button => _header = (HeaderButton)button);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<ToolbarButton>(11);
            builder.AddComponentParameter(12, "Icon", "general/settings");
            builder.AddComponentParameter(13, "Label", Text["SettingsMenu_Label"].Value);
            builder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create(this, Toggle));
            builder.AddComponentReferenceCapture(15, button => _toolbar = (ToolbarButton)button);
            builder.CloseComponent();
        }

        builder.CloseElement();

        if (_open)
        {
            builder.OpenComponent<Popup>(16);
            builder.AddComponentParameter(17, "Cells", Cells);
            builder.AddComponentParameter(18, "Label", Text["SettingsMenu_Label"].Value);
            // Places the popup beside the anchor span by the id set on it above.
            builder.AddComponentParameter(19, "Origin", PopupOrigin.Beside(_id));
            builder.AddComponentParameter(20, "OnChoose", EventCallback.Factory.Create<string>(this, Choose));
            builder.AddComponentParameter(21, "OnClose", EventCallback.Factory.Create(this, Dismiss));
            builder.CloseComponent();
        }

        builder.CloseElement();

        // The about dialog is added after the settings-menu div closes, so it sits outside that
        // div.
        if (_about)
        {
            builder.OpenComponent<AboutDialog>(22);
            builder.AddComponentParameter(23, "Name", Product);
            builder.AddComponentParameter(24, "Logo", Logo);
            builder.AddComponentParameter(25, "Version", Version);
            builder.AddComponentParameter(26, "OnClose", EventCallback.Factory.Create(this, CloseAbout));
            builder.CloseComponent();
        }
    }
}
