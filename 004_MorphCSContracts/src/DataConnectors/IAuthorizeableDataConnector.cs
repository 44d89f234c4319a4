/*
 * Lets a connector check and revoke its authorization asynchronously, and say whether a clone is
 * deauthorized.
 */
namespace Morph.CSContracts.DataConnectors
{
    public interface IAuthorizeableDataConnector
    {
        bool ShouldDeauthOnClone { get; }

        Task<bool> IsAuthorizedAsync(CancellationToken token);

        Task DeauthorizeAsync(CancellationToken token);
    }
}
