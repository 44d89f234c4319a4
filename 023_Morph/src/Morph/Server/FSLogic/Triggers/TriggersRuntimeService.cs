using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.Triggers;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Triggers
{
  public sealed partial class TriggersRuntimeService : ITriggersRuntimeService
  {
    internal ISystemScopedConnectorsService systemScopedConnectorsService;
    internal IServerSpace _serverSpace;
    internal bool _initialized;
  }
}
