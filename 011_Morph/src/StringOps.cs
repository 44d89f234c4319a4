/// <summary>
/// Looks up, once at type initialization, a public method on string that takes two string
/// parameters, with its name coming from FormatStringSource.awh, and caches the MethodInfo.
/// </summary>
internal static class StringOps
{
  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  internal static readonly global::System.Reflection.MethodInfo StringComparisonMethod;

  [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
  internal static int SlotCounter;

  static StringOps()
  {
      StringComparisonMethod = typeof(string).GetMethod(FormatStringSource.awh(-1288353665), new global::System.Type[]
      {
      typeof(string),
      typeof(string)});
  }
}
