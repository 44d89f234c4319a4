using System.Runtime.CompilerServices;

namespace Morph.Server.FSLogic.Interfaces
{
    /// <summary>
    /// User password history repository
    /// </summary>
    public interface IUserIntPasswordHistoryRepository
{
  /// <summary>
  /// Get password history for a user
  /// </summary>
  Morph.Server.FSLogic.Models.IdentitiesEntities.IntPasswordHistoryEntity[] GetPasswordHistory(Morph.Server.FSLogic.Models.UserId userId, int maxCountPerUser);

  /// <summary>
  /// Cleanup history for a user
  /// </summary>
  void ClearHistoryForUser(Morph.Server.FSLogic.Models.UserId userId);

  /// <summary>
  /// Add password to the history
  /// </summary>
  /// <returns>True if inserted, otherwise false</returns>
  bool AddPassword(Morph.Server.FSLogic.Models.UsersRepositoryDbRequests.SetUserIntIdentityDbRequest request, int maxCountPerUser);

  /// <summary>
  /// Primarily used for sanitazation - applies change of the max count per user,
  /// cleaning up data that is beyond allowed number for a user.
  /// </summary>
  void ApplyMaxCountPerUser(int maxCountPerUser);
}
}
