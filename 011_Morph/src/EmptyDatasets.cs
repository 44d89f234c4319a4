/// <summary>
/// Supplies one shared Dataset built from an empty F# field list, created once by the static
/// constructor so every reader of the field gets the same empty instance.
/// </summary>
internal static class EmptyDatasets
{
  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  internal static readonly global::Morph.FSContracts.Dataset EmptyDataset;

  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  internal static int DatasetCounter;

  static EmptyDatasets()
  {
      EmptyDataset = new global::Morph.FSContracts.Dataset(global::Microsoft.FSharp.Collections.FSharpList<global::Morph.FSContracts.Field>.Empty);
  }
}
