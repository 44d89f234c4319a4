using System;

namespace Morph.Server.FSLogic.WebHooks.Executors
{
  public interface IInteractionLogger : IDisposable
  {
    void Success(string message);
    void Message(string message);
    void Fail(Exception e);
  }
}
