using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Responsible for recalling session upon application startup from the database
    /// </summary>
    public interface IUserSessionsRecallService
{
  /// <summary>
  /// Reloads persisted sessions from the database; meant to run at application startup so existing
  /// tokens resolve again.
  /// </summary>
  Task RecallAllSessionsAsync();
}
}
