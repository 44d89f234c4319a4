using System;
using Microsoft.FSharp.Core;
using Morph.FSContracts;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// Encapsulates information about gateway message requests information such as number of messages requested or confirmed
    /// </summary>
    public interface IWebHookGatewayMessagesStatsService
{
  /// <summary>
  /// Writes information about requests for the needs of run usages
  /// </summary>
  void SaveRequestInfo(Guid runSessionId, RequestedMessagesUsageData data);

  /// <summary>
  /// Writes information about requests for the needs of run usages
  /// </summary>
  void SaveConfirmationInfo(Guid runSessionId, ConfirmationMessagesUsageData data);

  /// <summary>
  /// Drops the stats kept for the run session and returns them, or None if nothing was recorded for
  /// it.
  /// </summary>
  FSharpOption<GatewayMessagesUsage> Forget(Guid runSessionId);

  /// <summary>
  /// Returns the stats for the run session without removing them, or None if nothing was recorded.
  /// </summary>
  FSharpOption<GatewayMessagesUsage> GetStats(Guid runSessionId);
}
}
