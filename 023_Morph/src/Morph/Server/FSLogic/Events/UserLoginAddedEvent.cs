/*
 * Serializable event payload holding a user account entity and an added login entity, both visible
 * only inside the assembly.
 */
using System;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.Events;

[Serializable]
public sealed partial class UserLoginAddedEvent : UserLoginEventBase
{
    internal UserAccountEntity userAccount;
    internal UserLoginEntity addedUserLogin;
}
