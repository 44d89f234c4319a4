/*
 * Mutable holder for a username and password, both starting as empty strings.
 */
namespace Morph.CSContracts.DataConnectors.Capsules;

public sealed class UsernamePasswordCredentialCapsule
{
	public string UserName { get; set; } = string.Empty;

	public string Password { get; set; } = string.Empty;
}
