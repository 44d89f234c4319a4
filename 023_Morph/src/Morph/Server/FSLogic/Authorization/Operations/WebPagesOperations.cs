using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using System;

namespace Morph.Server.FSLogic.Authorization.Operations {
    /// <summary>
    /// Contains a collection of grouped requirements for web dashboard pages management operations over the
    /// Data Worker Services API
    /// </summary>
    [Serializable]
    public abstract partial class WebPagesOperations {
        /// <summary>
        /// Seeing web pages requires just the SeeWebPages operation. No organization-level access
        /// is checked.
        /// </summary>
        public static IAuthorizationRequirement[] SeeWebPages { get; } = [
            new OperationAuthorizationRequirement(OperationSpecific.Operation.SeeWebPages)
        ];
    }
}
