/*
 * Converts outgoing SSL settings into an SSL manager configuration through the adapter and pushes
 * it to the SSL manager.
 */
using Morph.CSContracts.Network;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.Services.OutgoingSsl;

public class OutgoingSslConfigurationApplier(
    ISslManagerConfigurationAdapter sslManagerConfigurationAdapter,
    ISslManager sslManager) : IOutgoingSslConfigurationApplier
{
    private readonly ISslManagerConfigurationAdapter _sslManagerConfigurationAdapter =
        sslManagerConfigurationAdapter;

    private readonly ISslManager _sslManager = sslManager;

    public void Apply(OutgoingSslSettings outgoingSslSettings)
    {
        if (outgoingSslSettings is null)
        {
            throw new ArgumentNullException(nameof(outgoingSslSettings));
        }

        // Conversion happens before Update, so if the adapter throws, the SSL manager is never
        // called.
        var sslConfiguration = _sslManagerConfigurationAdapter.AdaptFrom(outgoingSslSettings);
        _sslManager.Update(sslConfiguration);
    }
}
