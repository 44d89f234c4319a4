/*
 * Declares an authorization requirement that carries a shared-connector permission, plus a static
 * catalogue of space-permission requirements taken from ContactOperations and grouped into pages,
 * files and tasks arrays. All() chains those three groups. A separate array holds task-level
 * requirements from TaskOperations.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.WebConsole.Authorization
{
    /// <summary>
    /// Stores only the permission it is built with and has no check of its own. Code that evaluates
    /// the requirement reads it through SharedConnectorPermission.
    /// </summary>
    public class SpaceSharedConnectorAuthorizationRequirenent : Microsoft.AspNetCore.Authorization.IAuthorizationRequirement
    {
        public SpaceSharedConnectorAuthorizationRequirenent(SharedConnectorPermission sharedConnectorPermission)
        {
            SharedConnectorPermission = sharedConnectorPermission;
        }

        public SharedConnectorPermission SharedConnectorPermission { get; }
    }
    
    public static class PublicVisibleRequierenments
    {
        /// <summary>
        /// Concat is lazy and keeps the order pages, files, tasks, so enumeration yields 1 + 4 + 7
        /// = 12 requirements. TaskDependedRequirenments is left out, since its element type is
        /// TaskPermissionAuthorizationRequirement.
        /// </summary>
        public static IEnumerable<SpacePermissionAuthorizationRequirement> All()
            => PagesPublicVisibleRequirements
                .Concat(FilesPublicVisibleRequirements)
                .Concat(TasksPublicVisibleRequirements);

        public static readonly SpacePermissionAuthorizationRequirement[] FilesPublicVisibleRequirements =
            new[]
            {
                ContactOperations.FilesListRequirement,
                ContactOperations.FileUploadRequirement,
                ContactOperations.FileDownloadRequirement,
                ContactOperations.FileDeletionRequirement,
            };
        
        public static readonly SpacePermissionAuthorizationRequirement[] PagesPublicVisibleRequirements =
            new[]
            {
                ContactOperations.WebPagesViewRequirement,
            };
        
        public static readonly SpacePermissionAuthorizationRequirement[] TasksPublicVisibleRequirements =
            new[]
            {
                ContactOperations.TasksListRequirement,
                ContactOperations.TaskLogViewRequirement,
                ContactOperations.TaskLogDeletionRequirement,
                ContactOperations.TaskCreateRequirement,
                ContactOperations.TaskExecutionRequirement,
                ContactOperations.TaskModifyRequirement,
                ContactOperations.TaskDeletionRequirement,
            };

        /// <summary>
        /// Uses a different requirement type than the three space-level arrays, so it cannot be
        /// chained into All().
        /// </summary>
        public static readonly TaskPermissionAuthorizationRequirement[] TaskDependedRequirenments =
            new[]
            {
                TaskOperations.TaskExecutionRequirement,
                TaskOperations.TaskExecutionWithParametersRequirement
            };
    }
}
