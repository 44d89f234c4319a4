using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using System;

namespace Morph.Server.FSLogic.Authorization.Operations {
    /// <summary>
    /// Contains a collection of grouped requirements for the Web Automation system management operations over the
    /// Data Worker Services API
    /// </summary>
    [Serializable]
    public abstract class WebAutomationOperations {
        /// <summary>
        /// Viewing the environment needs only the web automation view-environment requirement.
        /// </summary>
        public static IAuthorizationRequirement[] ViewEnvironment { get; } = [
            new WebAutomationViewEnvironmentAuthorizationRequirement(),
        ];
    }

    /// <summary>
    /// Contains a collection of grouped requirements for the Web Spaces management operations over the Data
    /// Worker Services API
    /// </summary>
    [Serializable]
    public abstract class WebSpaceOperations {
        /// <summary>
        /// Previewing a public URL and creating a web space are separate operations. Each is
        /// checked on its own, with no organization-level requirement.
        /// </summary>
        public static IAuthorizationRequirement[] PreviewPublicUrl { get; } = [
            new WebSpacePreviewPublicUrlAuthorizationRequirement(),
        ];

        public static IAuthorizationRequirement[] CreateWebSpace { get; } = [
            new CreateWebSpaceAuthorizationRequirement(),
        ];
    }
}
