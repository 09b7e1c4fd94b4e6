using Jalronor.Sdk.Ui.Primitives.Feedback;
using Jalronor.Sdk.Desktop.Ui.Components.OAuth;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Jalronor.Sdk.Desktop.Ui.Components.Connections;

/// <summary>The one place a connection dialog's test shows its progress and its last outcome: spinner or sign-in wait while testing, reached line after.</summary>
public sealed class ConnectionTestStatus : ComponentBase
{
   bool _drawnTesting;
   bool _drawnInBrowser;
   string? _drawnProvider;
   bool _drawnCancels;
   string? _drawnReached;
   bool _drawn;
   EventCallback _cancel;

   /// <summary>The dialog's <c>testing</c>.</summary>
   [Parameter]
   public bool Testing { get; set; }

   /// <summary>Asks a browser sign-in's wait over the spinner.</summary>
   [Parameter]
   public bool InBrowser { get; set; }

   /// <summary>A provider rewords a sign-in's wait over its own.</summary>
   [Parameter]
   public string? Provider { get; set; }

   /// <summary>The abort a browser sign-in's wait offers; the spinner never offers one.</summary>
   [Parameter]
   public EventCallback OnCancel { get; set; }

   /// <summary>
   /// The dialog's success line.
   /// </summary>
   [Parameter]
   public string? Reached { get; set; }

   protected override void OnParametersSet()
   {
      // Rewrapped on every parameter set so the sign-in wait always calls the current handler;
      // default when none is bound.
      _cancel = OnCancel.HasDelegate ? EventCallback.Factory.Create(this, CancelAsync) : default;

      // The first parameter set records the state before the first render, since the first render
      // happens whether ShouldRender agrees or not.
      if (!_drawn)
         KeepWhatIsDrawn();
   }

   protected override bool ShouldRender()
   {
      // Repaints only when something shown changes; the callback counts only by whether one is
      // bound, since a new handler is reached through _cancel anyway.
      var repaint = Testing != _drawnTesting || InBrowser != _drawnInBrowser || Provider != _drawnProvider ||
                    OnCancel.HasDelegate != _drawnCancels || Reached != _drawnReached;
      if (repaint)
         KeepWhatIsDrawn();

      return repaint;
   }

   protected override void BuildRenderTree(RenderTreeBuilder builder)
   {
      if (Testing)
      {
         // A browser sign-in wait replaces the spinner and is the only state that offers a cancel.
         if (InBrowser)
         {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "connection-test-wait");
            builder.OpenComponent<BrowserSignInWait>(2);
            builder.AddComponentParameter(3, "Provider", Provider);
            builder.AddComponentParameter(4, "OnCancel", _cancel);
            builder.CloseComponent();
            builder.CloseElement();
            return;
         }

         builder.OpenComponent<Loader>(5);
         builder.CloseComponent();
         return;
      }

      // With testing done and no success line, nothing is drawn.
      if (Reached is { } reached)
      {
         builder.OpenElement(6, "span");
         builder.AddAttribute(7, "class", "connection-test-result");
         builder.AddAttribute(8, "role", "status");
         builder.OpenComponent<Hint>(9);
         builder.AddComponentParameter(10, "Text", reached);
         builder.AddComponentParameter(11, "Status", HintStatus.Success);
         // The success line is capped at two lines.
         builder.AddComponentParameter(12, "Lines", (int?)2);
         builder.CloseComponent();
         builder.CloseElement();
      }
   }

   void KeepWhatIsDrawn()
   {
      _drawn = true;
      _drawnTesting = Testing;
      _drawnInBrowser = InBrowser;
      _drawnProvider = Provider;
      _drawnCancels = OnCancel.HasDelegate;
      _drawnReached = Reached;
   }

   Task CancelAsync() => OnCancel.InvokeAsync();
}
