/*
 * Holds the user claims taken from an external identity provider: the provider id, fully qualified
 * name, display name, object id, an optional deferred object id and the group object ids.
 */
using System;
using Microsoft.FSharp.Core;


namespace Morph.Server.FSLogic.Models.UserSignIn
{
    [Serializable]
    public sealed class ExtIdPClaimsData
    {
        // ReSharper disable InconsistentNaming
        internal StrictIdPObjectId userObjectId;

        internal string userFqn;

        internal FSharpOption<DeferredIdPObjectId> userDeferredObjectId;

        internal IdPId idPId;

        internal StrictIdPObjectId[] groupsObjectIds;

        internal string displayName;
        // ReSharper restore InconsistentNaming

        public ExtIdPClaimsData()
        {
        }

        /// <summary>
        /// The parameterless constructor leaves every field at its default, so groupsObjectIds
        /// stays null until it is set, while this one fills all six.
        /// </summary>
        public ExtIdPClaimsData(IdPId idPId, string userFqn, string displayName, StrictIdPObjectId userObjectId,
            FSharpOption<DeferredIdPObjectId> userDeferredObjectId, StrictIdPObjectId[] groupsObjectIds)
        {
            this.idPId = idPId;
            this.userFqn = userFqn;
            this.displayName = displayName;
            this.userObjectId = userObjectId;
            this.userDeferredObjectId = userDeferredObjectId;
            this.groupsObjectIds = groupsObjectIds;
        }

        /// <summary>
        /// Only userFqn has a public accessor here.
        /// </summary>
        public string UserFullyQualifiedName => this.userFqn;
    }
}
