using Jalronor.Sdk.Desktop.Connections;
using Jalronor.Sdk.Desktop.Connections.Tls;
using System;

namespace Jalronor.Sdk.Desktop.Ui.Components.Connections;

/// <summary>The piece of a dialog's test journal its status row shows: a plain note, or the reason no result card can carry.</summary>
public sealed record ConnectionTestOutcome
{
   /// <summary>
   /// Private so an outcome comes only from Reached or Refused, each setting exactly one of the two
   /// properties.
   /// </summary>
   private ConnectionTestOutcome() { }

   public string? Summary { get; private init; }
   public ConnectionRefusal? Refusal { get; private init; }

   public static ConnectionTestOutcome Reached(string summary)
   {
      // A reached note must carry visible text; null, empty or whitespace-only summaries throw.
      ArgumentException.ThrowIfNullOrWhiteSpace(summary);
      return new() { Summary = summary };
   }

   public static ConnectionTestOutcome Refused(ConnectionRefusal refusal)
   {
      ArgumentNullException.ThrowIfNull(refusal);
      return new() { Refusal = refusal };
   }
}
