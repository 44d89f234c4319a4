/*
 * Tells whether the server treated the user as anonymous because it was given a wrong session.
 */
using Morph.Server.Sdk.Model;

namespace Morph.DataDrivers.MorphServer;

public static class MorphSdkExtensions {

	public static bool HasInvalidSession(this AuthenticatedUser authenticatedUser) {
		return authenticatedUser is AnonumousAuthenticatedUser { AnonymousDueWrongSession: true };
	}
}
