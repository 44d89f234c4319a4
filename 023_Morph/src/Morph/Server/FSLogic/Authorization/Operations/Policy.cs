using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using System;

namespace Morph.Server.FSLogic.Authorization.Operations {

    /// <summary>
    /// Contains a collection of grouped requirements over specific role based policies over the
    /// Data Worker Services API
    /// </summary>
    [Serializable]
    public abstract partial class Policy {
        /// <summary>
        /// The administrator access, by the name its callers use: the requirement the admin handler
        /// checks (AdminRequirements, Policy.Requirements.cs; this copy named it by operation, which no handler reads).
        /// </summary>
        public static IAuthorizationRequirement[] AdminAccess => AdminRequirements;

        /// <summary>
        /// The administrator access signed in via the monitor (the rescue login), by the name its callers
        /// use: AdminWebSpaceRequirements (Policy.Requirements.cs).
        /// </summary>
        public static IAuthorizationRequirement[] AdminAccessViaMonitor => AdminWebSpaceRequirements;
    }
}
