namespace Morph.Server.FSLogic.Models
{
  public abstract partial class DiagnosticLog
  {
    /// <summary>
    /// A file log that replaces the file's earlier content when the log first writes (the desktop's trace of one
    /// run); everywhere else it is a FlushInfoFile.
    /// </summary>
    public static DiagnosticLog NewFlushInfoFileInReplaceMode(string _fullFilePath) => new FlushInfoFileInReplaceMode(_fullFilePath);

    public class FlushInfoFileInReplaceMode : FlushInfoFile
    {
      internal FlushInfoFileInReplaceMode(string _fullFilePath) : base(_fullFilePath)
      {
      }
    }
  }
}
