/*
 * Turns a raw text value into its ServerTaskMode case, accepting only the exact case names.
 */
namespace Morph.Server.FSLogic.Models
{

  [Microsoft.FSharp.Core.RequireQualifiedAccess()]
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static class ServerTaskModeModule
  {
    public static Morph.Server.FSLogic.Models.ServerTaskMode fromXmlString(string raw)
    {
      // The comparison is ordinal and case-sensitive, so "python" or a null raw matches nothing
      // and falls through to the failure below.
      if (string.Equals(raw, "MorphProject"))
        return Morph.Server.FSLogic.Models.ServerTaskMode.MorphProject;
      if (string.Equals(raw, "Python"))
        return Morph.Server.FSLogic.Models.ServerTaskMode.Python;
      // Puts raw into the message and throws instead of returning a value.
      return Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThenFail<Microsoft.FSharp.Core.FSharpFunc<string, ServerTaskMode>, ServerTaskMode>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<string, ServerTaskMode>, Microsoft.FSharp.Core.Unit, string, ServerTaskMode, string>("Unknown task mode '%s'")).Invoke(raw);
    }
  }
}
