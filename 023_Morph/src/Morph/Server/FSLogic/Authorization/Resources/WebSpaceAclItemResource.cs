using System;
using Morph.Server.FSLogic.Models.WebTasks;

namespace Morph.Server.FSLogic.Authorization.Resources;

[Serializable]
public sealed class WebSpaceAclItemResource
{
    internal IServerSpaceLight serverSpace;

    internal WebSpaceAclItem aclItem;
}
