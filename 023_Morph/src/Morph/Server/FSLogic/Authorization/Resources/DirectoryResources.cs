using System;

namespace Morph.Server.FSLogic.Authorization.Resources;

/// <summary>
/// The users directory as a whole, the resource of its operations (it carries no data).
/// </summary>
[Serializable]
public sealed class UsersDirectoryResource
{
}

/// <summary>
/// The user groups directory as a whole, the resource of its operations (it carries no data).
/// </summary>
[Serializable]
public sealed class UserGroupsDirectoryResource
{
}
