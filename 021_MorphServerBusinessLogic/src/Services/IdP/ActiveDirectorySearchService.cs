using System.DirectoryServices.AccountManagement;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Model.WindowsIdentities;

namespace Morph.Server.BusinessLogic.Services.IdP;

/// <summary>
/// Finds a user or a group of a Microsoft Active Directory domain by its DOMAIN\NAME, over the connection of the
/// provider's settings (its server, or the domain the name gives when no server is set; its account, or the server's
/// own when none is set). A name the domain does not know gives null.
/// </summary>
public class ActiveDirectorySearchService : IActiveDirectorySearchService
{
	public AdUser ResolveUserByFqn(string fullyQualifiedName, ActiveDirectoryConnectionSettings settings)
	{
		var (domain, name) = SplitFqn(fullyQualifiedName);
		using var context = OpenContext(domain, settings);
		using var user = UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, name);
		if (user == null)
		{
			return null;
		}

		return new AdUser
		{
			FullyQualifiedName = ToFqn(domain, user.SamAccountName),
			Sid = user.Sid?.Value,
			Guid = user.Guid,
			FullName = user.DisplayName,
		};
	}

	public AdGroup ResolveGroupByFqn(string fullyQualifiedName, ActiveDirectoryConnectionSettings settings)
	{
		var (domain, name) = SplitFqn(fullyQualifiedName);
		using var context = OpenContext(domain, settings);
		using var group = GroupPrincipal.FindByIdentity(context, IdentityType.SamAccountName, name);
		if (group == null)
		{
			return null;
		}

		return new AdGroup
		{
			FullyQualifiedName = ToFqn(domain, group.SamAccountName),
			Sid = group.Sid?.Value,
			Guid = group.Guid,
			Name = group.Name,
		};
	}

	// DOMAIN\NAME; a name without a domain is looked up in the domain of the settings' server.
	private static (string domain, string name) SplitFqn(string fullyQualifiedName)
	{
		if (string.IsNullOrWhiteSpace(fullyQualifiedName))
		{
			throw new ArgumentException("A fully qualified name (DOMAIN\\NAME) is required.", nameof(fullyQualifiedName));
		}

		var separator = fullyQualifiedName.IndexOf('\\');
		return separator < 0
			? (null, fullyQualifiedName.Trim())
			: (fullyQualifiedName.Substring(0, separator).Trim(), fullyQualifiedName.Substring(separator + 1).Trim());
	}

	private static string ToFqn(string domain, string samAccountName)
	{
		return string.IsNullOrEmpty(domain) ? samAccountName : domain + "\\" + samAccountName;
	}

	private static PrincipalContext OpenContext(string domain, ActiveDirectoryConnectionSettings settings)
	{
		var server = string.IsNullOrWhiteSpace(settings.Server) ? domain : settings.Server;
		return settings.RequiresPassword()
			? new PrincipalContext(ContextType.Domain, server, settings.UserLogin, settings.Password)
			: new PrincipalContext(ContextType.Domain, server);
	}
}
