namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using Requirements;

/// <summary>
/// Requirements corresponding to journal service requests
/// </summary>
public partial class JournalOperations
{
    /// <summary>
    /// Requirements for retrieving a journal listing
    /// </summary>
    public static readonly IAuthorizationRequirement[] RetrieveJournalListRequirements =
       new IAuthorizationRequirement[]
          {
              new JournalEntityViewAuthorizationRequirement()
          };
}
