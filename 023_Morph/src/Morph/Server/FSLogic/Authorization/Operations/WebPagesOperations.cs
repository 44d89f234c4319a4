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
        /// Seeing web pages, by the name its callers use: the web pages requirement its handlers check
        /// (SeeWebPagesRequirements, WebPagesOperations.Requirements.cs; this copy named it by operation, which no handler reads).
        /// </summary>
        public static IAuthorizationRequirement[] SeeWebPages => SeeWebPagesRequirements;
    }
}
