/*
 * Exposes email login details and turns them into an ICredentials object for System.Net calls.
 */
using System.Net;

namespace Morph.CSContracts.DataConnectors
{
    public interface IHasEmailCredentials
    {
        string LoginEmail { get; }

        string Domain { get; }

        string Password { get; }

        ICredentials GetNetworkCredential();
    }
}
