/*
 * Reads sign-in scopes from XML and maps a scope to a short text code.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Models.UserPermissions;

public static class SignInScopesDeserializer
{
	private static IEnumerable<SignInScope> DeserializeSeq(XElement xdata)
	{
		// If there is no S child, rxel is null and enumeration throws a NullReferenceException.
		var rxel = xdata.Element(XName.Get("S"));
		using var scopesEnum = rxel.Elements(XName.Get("SI")).GetEnumerator();

		while (scopesEnum.MoveNext())
		{
			var xel = scopesEnum.Current;
			yield return SignInScope.FromString(xel.Value);
		}
	}

	private static string MapScope(SignInScope input)
	{
		// SFTP is checked before server admin, and any other scope maps to "generic".
		if (input.IsSftpFeature) return "sftp";
		if (input.IsServerAdmin) return "srv-admin";
		return "generic";
	}

	public static SignInScopes Deserialize(XElement xdata) =>
		new SignInScopes(DeserializeSeq(xdata));

	public static string Map(SignInScope input) => MapScope(input);
}
