using System.Diagnostics;
using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace App.Connectors
{
    internal static partial class ComparisonHelpers
    {
        /// <summary>
        /// The first-use setup that the web automation operation classes touch from their static
        /// constructors: it fills each class's requirement lists, one operation name each (as the
        /// .2.cs copies and the WebTask, WebTaskManagement and OrphanWebTask operation files build
        /// them), and advances its init count past its last getter.
        /// </summary>
        internal static class WebFeaturePolicyRegistrar
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static int WebFeatureRegistrationMarker;

            static WebFeaturePolicyRegistrar()
            {
                WebSpaceManagementOperations.WebSpaceConfigRequirements = new IAuthorizationRequirement[] { new WebSpaceManagementAuthorizationRequirement(WebSpaceManagementOperationName.RetrieveWebSpaceConfig) };
                WebSpaceManagementOperations.RemoveWebSpaceRequirements = new IAuthorizationRequirement[] { new WebSpaceManagementAuthorizationRequirement(WebSpaceManagementOperationName.RemoveWebSpace) };
                WebSpaceManagementOperations.UpdateWebSpaceRequirements = new IAuthorizationRequirement[] { new WebSpaceManagementAuthorizationRequirement(WebSpaceManagementOperationName.UpdateWebSpace) };
                WebSpaceManagementOperations.UploadLogoRequirements = new IAuthorizationRequirement[] { new WebSpaceManagementAuthorizationRequirement(WebSpaceManagementOperationName.UploadLogo) };
                WebSpaceManagementOperations.RemoveLogoRequirements = new IAuthorizationRequirement[] { new WebSpaceManagementAuthorizationRequirement(WebSpaceManagementOperationName.RemoveLogo) };
                WebTaskOperations.ListAllWebTasksRequirements = new IAuthorizationRequirement[] { new ListAllWebTasksAuthorizationRequirement() };
                WebTaskOperations.CreateWebTaskRequirements = new IAuthorizationRequirement[] { new CreateWebTaskAuthorizationRequirement() };
                WebTaskManagementOperations.RetrieveWebTaskRequirements = new IAuthorizationRequirement[] { new WebTaskManagementAuthorizationRequirement(WebTaskManagementOperationName.Retrieve) };
                WebTaskManagementOperations.RemoveWebTaskRequirements = new IAuthorizationRequirement[] { new WebTaskManagementAuthorizationRequirement(WebTaskManagementOperationName.Remove) };
                WebTaskManagementOperations.UpdateWebTaskRequirements = new IAuthorizationRequirement[] { new WebTaskManagementAuthorizationRequirement(WebTaskManagementOperationName.Update) };
                WebTaskManagementOperations.SyncWebTaskRequirements = new IAuthorizationRequirement[] { new WebTaskManagementAuthorizationRequirement(WebTaskManagementOperationName.Sync) };
                OrphanWebTaskOperations.ListAllOrphanWebTaskRequirements = new IAuthorizationRequirement[] { new ListAllOrphanWebTasksAuthorizationRequirement() };
                OrphanWebTaskManagementOperations.RemoveOrphanWebTaskRequirements = new IAuthorizationRequirement[] { new OrphanWebTaskManagementAuthorizationRequirement(OrphanWebTaskManagementOperationName.RemoveOrphanWebTask) };
                WebSpaceAclOperations.ListAclRequirements = new IAuthorizationRequirement[] { new WebSpaceAclAuthorizationRequirement(WebSpaceAclOperationName.ListAcl) };
                WebSpaceAclOperations.AddSingleUserRequirements = new IAuthorizationRequirement[] { new WebSpaceAclAuthorizationRequirement(WebSpaceAclOperationName.AddSingleUser) };
                WebSpaceAclOperations.UserUpdateRequirements = new IAuthorizationRequirement[] { new WebSpaceAclAuthorizationRequirement(WebSpaceAclOperationName.InitiateUserUpdate) };
                WebSpaceAclOperations.BatchUpsertEmailsRequirements = new IAuthorizationRequirement[] { new WebSpaceAclAuthorizationRequirement(WebSpaceAclOperationName.BatchUpsertEmails) };
                WebSpaceAclOperations.BatchDeleteRequirements = new IAuthorizationRequirement[] { new WebSpaceAclAuthorizationRequirement(WebSpaceAclOperationName.InitiateBatchDelete) };
                WebSpaceAclOperations.BatchSuspendRequirements = new IAuthorizationRequirement[] { new WebSpaceAclAuthorizationRequirement(WebSpaceAclOperationName.InitiateBatchSuspend) };
                WebSpaceAclOperations.BatchActivationRequirements = new IAuthorizationRequirement[] { new WebSpaceAclAuthorizationRequirement(WebSpaceAclOperationName.InitiateBatchActivation) };
                WebSpaceAclItemOperations.UpdateAclItemRequirements = new IAuthorizationRequirement[] { new WebSpaceAclItemAuthorizationRequirement(WebSpaceAclItemOperationName.UserUpdate) };
                WebSpaceAclItemOperations.DeleteAclItemRequirements = new IAuthorizationRequirement[] { new WebSpaceAclItemAuthorizationRequirement(WebSpaceAclItemOperationName.Delete) };
                WebSpaceAclItemOperations.SuspendAclItemRequirements = new IAuthorizationRequirement[] { new WebSpaceAclItemAuthorizationRequirement(WebSpaceAclItemOperationName.Suspend) };
                WebSpaceAclItemOperations.ActivateAclItemRequirements = new IAuthorizationRequirement[] { new WebSpaceAclItemAuthorizationRequirement(WebSpaceAclItemOperationName.Activate) };
                WebSpacePermittedDomainsOperations.CurrentConfigRequirements = new IAuthorizationRequirement[] { new WebSpacePermittedDomainAuthorizationRequirement(WebSpacePermittedDomainsOperationName.RetrieveCurrentConfig) };
                WebSpacePermittedDomainsOperations.AllowListRequirements = new IAuthorizationRequirement[] { new WebSpacePermittedDomainAuthorizationRequirement(WebSpacePermittedDomainsOperationName.ManageAllowList) };
                WebSpacePermittedDomainsOperations.BlockListRequirements = new IAuthorizationRequirement[] { new WebSpacePermittedDomainAuthorizationRequirement(WebSpacePermittedDomainsOperationName.ManageBlockList) };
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
