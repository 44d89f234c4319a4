namespace Morph.Server.FSLogic.Triggers.PollerHost
{
  public partial class ExecutionSession
  {
    /// <summary>
    /// Ends the polling run: its token is cancelled and released.
    /// </summary>
    public void Dispose()
    {
      _cts.Cancel();
      _cts.Dispose();
    }
  }
}

namespace Morph.Server.FSLogic.Triggers.ListenerHost
{
  public partial class ListeningSession
  {
    /// <summary>
    /// Ends the listening: its token is cancelled and released.
    /// </summary>
    public void Dispose()
    {
      _cts.Cancel();
      _cts.Dispose();
    }
  }
}
