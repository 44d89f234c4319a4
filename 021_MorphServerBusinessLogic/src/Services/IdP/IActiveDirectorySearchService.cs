using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Model.WindowsIdentities;

namespace Morph.Server.BusinessLogic.Services.IdP;

public interface IActiveDirectorySearchService
{
	AdUser ResolveUserByFqn(string fullyQualifiedName, ActiveDirectoryConnectionSettings settings);
	AdGroup ResolveGroupByFqn(string fullyQualifiedName, ActiveDirectoryConnectionSettings settings);
}
