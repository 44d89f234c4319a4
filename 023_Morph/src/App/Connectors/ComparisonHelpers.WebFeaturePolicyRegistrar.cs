using System.Diagnostics;
using Morph.Server.FSLogic.Authorization.Operations;

namespace App.Connectors
{
    internal static partial class ComparisonHelpers
    {
        /// <summary>
        /// The first-use setup that the web automation operation classes touch from their static
        /// constructors. Their requirement lists are built beside them (the .2.cs halves and the
        /// WebTask, WebTaskManagement and OrphanWebTask operation files), so it only advances each
        /// class's init count past its last getter.
        /// </summary>
        internal static class WebFeaturePolicyRegistrar
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static int WebFeatureRegistrationMarker;

            static WebFeaturePolicyRegistrar()
            {
                WebSpaceManagementOperations.WebSpaceInitStage = 5;
                WebTaskOperations.WebTaskInitStage = 2;
                WebTaskManagementOperations.WebTaskManagementInitStage = 4;
                OrphanWebTaskOperations.OrphanWebTaskInitStage = 1;
                OrphanWebTaskManagementOperations.OrphanWebTaskManagementInitStage = 1;
                WebSpaceAclOperations.InitCount = 7;
                WebSpaceAclItemOperations.InitCount = 4;
                WebSpacePermittedDomainsOperations.InitCount = 3;
            }
        }
    }
}
