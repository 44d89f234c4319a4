using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using System;

namespace Morph.Server.FSLogic.Authorization.Operations {
    /// <summary>
    /// Contains a collection of grouped requirements for space management operations over the
    /// Data Worker Services API
    /// </summary>
    [Serializable]
    public abstract partial class SpaceOperations {
        /// <summary>
        /// The space status, by the name its callers use: the space requirement the space handler checks
        /// (StatusRequirements, SpaceOperations.Requirements.cs; this copy named it by operation, which no handler reads).
        /// </summary>
        public static IAuthorizationRequirement[] Status => StatusRequirements;
    }
}
