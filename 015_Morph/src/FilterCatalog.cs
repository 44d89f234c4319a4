/// <summary>
/// Exposes one shared default field filter, a curried function taking a keep/remove matching mode
/// and then a field array and returning a field array.
/// </summary>
internal static class FilterCatalog
{
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static readonly global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.CSContracts.KeepRemoveMatchingMode, global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.FSContracts.Field[], global::Morph.FSContracts.Field[]>> DefaultFilter;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    internal static int initCount;

    static FilterCatalog()
    {
        // Set once when the type initialises; every reader gets this same singleton instance.
        DefaultFilter = global::KeepRemoveMatchingFunctions.DefaultFieldFilter.Instance;
    }
}
