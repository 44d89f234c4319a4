using System;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace Morph.Server.FSLogic.Events
{
    // The events of the identity providers, user groups and space roles that the identity services
    // raise, and the start of the custom API server service.

    /// <summary>An identity provider was removed.</summary>
    [Serializable]
    public sealed class IdPDeletedEvent : EventBaseWithInitiator
    {
        public IdPDeletedEvent(InitiatorContext initiatorContext, IdPId idPId)
            : base(initiatorContext)
        {
            this.IdPId = idPId;
        }

        public IdPId IdPId { get; }
    }

    /// <summary>The credentials of an identity provider changed (the old ones null when it had none to configure).</summary>
    [Serializable]
    public sealed class IdPCredentialsChangedEvent : EventBaseWithInitiator
    {
        public IdPCredentialsChangedEvent(InitiatorContext initiatorContext, IdPId idPId, IIdPCredentials oldCredentials, IIdPCredentials newCredentials)
            : base(initiatorContext)
        {
            this.IdPId = idPId;
            this.OldCredentials = oldCredentials;
            this.NewCredentials = newCredentials;
        }

        public IdPId IdPId { get; }

        public IIdPCredentials OldCredentials { get; }

        public IIdPCredentials NewCredentials { get; }
    }

    /// <summary>A user group changed, from <see cref="OriginalUserGroup"/> to <see cref="UpdatedUserGroup"/>.</summary>
    [Serializable]
    public sealed class UserGroupUpdatedEvent : EventBaseWithInitiator
    {
        public UserGroupUpdatedEvent(InitiatorContext initiatorContext, UserGroupEntity originalUserGroup, UserGroupEntity updatedUserGroup)
            : base(initiatorContext)
        {
            this.OriginalUserGroup = originalUserGroup;
            this.UpdatedUserGroup = updatedUserGroup;
        }

        public UserGroupEntity OriginalUserGroup { get; }

        public UserGroupEntity UpdatedUserGroup { get; }
    }

    /// <summary>A role of a space was created.</summary>
    [Serializable]
    public sealed class RoleCreatedEvent : EventBaseWithInitiator
    {
        public RoleCreatedEvent(InitiatorContext initiatorContext, string spaceName, RoleEntity role)
            : base(initiatorContext)
        {
            this.SpaceName = spaceName;
            this.Role = role;
        }

        public string SpaceName { get; }

        public RoleEntity Role { get; }
    }

    /// <summary>A role of a space changed, from <see cref="OriginalRole"/> to <see cref="UpdatedRole"/>.</summary>
    [Serializable]
    public sealed class RoleUpdatedEvent : EventBaseWithInitiator
    {
        public RoleUpdatedEvent(InitiatorContext initiatorContext, string spaceName, RoleEntity originalRole, RoleEntity updatedRole)
            : base(initiatorContext)
        {
            this.SpaceName = spaceName;
            this.OriginalRole = originalRole;
            this.UpdatedRole = updatedRole;
        }

        public string SpaceName { get; }

        public RoleEntity OriginalRole { get; }

        public RoleEntity UpdatedRole { get; }
    }

    /// <summary>A role of a space was removed.</summary>
    [Serializable]
    public sealed class RoleDeletedEvent : EventBaseWithInitiator
    {
        public RoleDeletedEvent(InitiatorContext initiatorContext, string spaceName, RoleEntity role)
            : base(initiatorContext)
        {
            this.SpaceName = spaceName;
            this.Role = role;
        }

        public string SpaceName { get; }

        public RoleEntity Role { get; }
    }

    /// <summary>The custom API server service has started.</summary>
    [Serializable]
    public sealed class ApiServerServiceCoreStartedEvent : EventBaseWithInitiator
    {
        public ApiServerServiceCoreStartedEvent(InitiatorContext initiatorContext) : base(initiatorContext) { }
    }

    /// <summary>A run of a task of a space started.</summary>
    [Serializable]
    public sealed class TaskStartedEvent : TaskEventBase
    {
        public TaskStartedEvent(IServerSpace space, ServerJob job, Morph.Scheduler.JobTriggerType jobTriggerType)
            : base(space, job, jobTriggerType)
        {
        }
    }
}
