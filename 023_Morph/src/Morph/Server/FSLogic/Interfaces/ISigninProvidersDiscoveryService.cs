/*
 * Declares discovery of the public sign-in providers as an array.
 */
using Morph.Server.FSLogic.Models.UserSignIn;

namespace Morph.Server.FSLogic.Interfaces;

public interface ISigninProvidersDiscoveryService
{
    DiscoveredAuthProvider[] DiscoverPublicProviders();
}
