using Jalronor.Sdk.Ui;
using Jalronor.Sdk.Ui.Components.Charts;
using Jalronor.Sdk.Ui.Components.Graphs;
using Jalronor.Sdk.Ui.Components.Overlays;
using Jalronor.Sdk.Ui.Components.Shell;
using Jalronor.Sdk.Ui.Components.Tabs;
using Jalronor.Sdk.Ui.Primitives.Inputs;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
namespace Jalronor.Sdk.Desktop.Ui.Screens.Components;

/// <summary>
///   the primitives, one tidy example of each
///   </summary>
public sealed partial class PrimitiveSamples : ComponentBase
  {
  /// <summary>fills the example lists</summary>
  protected override void OnInitialized()
    {
    _addShortcut = Keys.Write(new() { Key = "N", Command = true } ); // ⌘N
    _orders = Orders();
    _sizes = Sizes(); 
    _views = Views();
    _viewsOfGlyphs = ViewsOfGlyphs();
    _rows = Rows();
    _shownLines = ShownLines();
    _editorTabs = SampleEditorTabs();
    _editorTabLines = EditorTabLines();
    // The same lines are returned whatever the tab, so every tab's menu stays in step.
    _linesOfATab = _ => _editorTabLines; // every item's the same one, here
    _menuLines = MenuLines();
    _toolbarMenuLines = ToolbarMenuLines();
    _projects = SampleProjects();
    _graphNodes = GraphNodes();
    // The chart span, the lane window and the lanes' "now" are all derived from this one reading,
    // so they stay consistent with each other; reading the clock again would let them drift apart.
    _chartTo = Clock.GetUtcNow();      // pinned once: the span's one end
    _chartFrom = _chartTo.AddHours( -1 ); // and the other, an hour back
    // Both series are built back from _chartTo, so they share the same right edge; the average is
    // the dashed line drawn over usage.
    _chart =
      [
        new ChartSeries { Key = "usage", Name =Text["PrimitiveSamples_ChartUsage"], Points = PointsOf( _chartTo, 45, 20 ) },
        new ChartSeries { Key = "average", Name =Text["PrimitiveSamples_ChartAverage"], Points = PointsOf( _chartTo, 40, 6 ),
                          Dashed = true }];
    // Runs after _chart, _chartFrom and _chartTo are all set, since drawing reads them.
    DrawTheChart();
    // the graph draws this screen's nodes and edges, and nothing else
    _graphDrawing = GraphDrawing.Of( _graphNodes, GraphEdges );
    // the lanes lay out this screen's three lanes over the last hour, "now" pinned five minutes back
    _timeLanesLayout = TimeLanesLayout.Of(TimeLaneSamples, from: _chartTo.AddHours( -1 ), to: _chartTo, now: _chartTo.AddMinutes( -5 ),
                                zone: Clock.LocalTimeZone); 
    _address = Text["PrimitiveSamples_AddressValue"];
    _wrongAddress = Text["PrimitiveSamples_AddressWrong"];
    _unfound = Text["PrimitiveSamples_Unfound"]; // a name with no node behind it
    _search = Text["PrimitiveSamples_SearchValue"];
    // Laid out last, after every list and text above is filled.
    LayOutTheTree();
    LayOutTheFields();
    }
  }
