using Microsoft.FSharp.Core;
using Morph.CSContracts.Encryption;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Spaces
{
    /// <summary>
    /// The read password of a space's connectors repository, as the server keeps it in its credential vault
    /// (per space and repository: IServerCredentialVault.LoadSpaceReadPassword).
    /// </summary>
    public static class SharedConnectorsHelper
    {
        /// <summary>
        /// The stored read password of the space's repository file; None where none is stored (a repository
        /// made without a read password).
        /// </summary>
        public static FSharpOption<string> RetrieveRepositoryReadPassword(IServerSpace serverSpace, IServerCredentialVault serverCredentialVault)
        {
            var password = serverCredentialVault.LoadSpaceReadPassword(serverSpace.NameNormalized, serverSpace.SpaceSettings.RepositoryFile);
            return string.IsNullOrEmpty(password) ? FSharpOption<string>.None : FSharpOption<string>.Some(password);
        }
    }
}
