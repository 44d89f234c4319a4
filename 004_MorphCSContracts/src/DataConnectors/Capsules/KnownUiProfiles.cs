using System.Collections.Generic;

namespace Morph.CSContracts.DataConnectors.Capsules;

/// <summary>
/// The well-known profile keys and their field shapes.
///
/// UsernamePassword -- a text username and a masked secret password.
/// ApiKey -- a single masked secret.
/// MsalOauth -- no collected fields.
/// </summary>
public static class KnownUiProfiles
{
	public static readonly CapsuleUiProfile UsernamePassword = new(
		"username-password",
		new List<CapsuleFormField>
		{
			new ( "username", FormFieldKind.Text,   "Username", Required: true ),
			new ( "password", FormFieldKind.Secret, "Password", Required: false )
		} );

	public static readonly CapsuleUiProfile ApiKey = new(
		"api-key",
		new List<CapsuleFormField>
		{
			new ( "api-key", FormFieldKind.Secret, "API Key", Required: true )
		} );

	/// <summary>
	/// An empty field list, so nothing is collected from the user for this profile.
	/// </summary>
	public static readonly CapsuleUiProfile MsalOauth = new(
		"msal-oauth",
		new List<CapsuleFormField>() );

	/// <summary>
	/// Keyed by each profile's own Key, so a new profile must also be added here or Find and
	/// TryFind will not see it. A duplicate key would throw while the type initializes.
	/// </summary>
	public static readonly IReadOnlyDictionary<string, CapsuleUiProfile> All
		= new Dictionary<string, CapsuleUiProfile>
		{
			[ UsernamePassword.Key ]	= UsernamePassword,
			[ ApiKey.Key ]				= ApiKey,
			[ MsalOauth.Key ]			= MsalOauth
		};

	/// <summary>
	/// Throws InvalidOperationException for an unknown key. Use TryFind when a miss is expected.
	/// Lookup is ordinal and case-sensitive.
	/// </summary>
	public static CapsuleUiProfile Find( string key )
	{
		if ( All.TryGetValue( key, out var found ) )
			return found;
		throw new System.InvalidOperationException( $"Unknown capsule UI profile '{key}'." );
	}

	public static bool TryFind( string key, out CapsuleUiProfile? profile )
	{
		return All.TryGetValue( key, out profile );
	}

	/// <summary>
	/// The canonical form-field names the well-known profiles use.
	/// </summary>
	public static class KnownFormFields
	{
		/// <summary>
		/// These match the field names declared in the profiles above, so change both together.
		/// </summary>
		public const string Username	= "username";
		public const string Password	= "password";
		public const string ApiKeyField	= "api-key";
	}
}
