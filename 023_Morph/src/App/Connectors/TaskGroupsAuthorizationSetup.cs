/*
 * Fills the task-group requirement lists when the nested class is first used: the list and manage
 * operations each get an array holding a single requirement tagged with that operation's name.
 */
using System.Diagnostics;
using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace App.Connectors
{
    internal static partial class ComparisonHelpers
    {
        internal static class TaskGroupsAuthorizationSetup
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static int TaskGroupsInitFlag;

            /// <summary>
            /// Runs once, before the first access to a static member such as TaskGroupsInitFlag;
            /// TaskGroupsInitStage reaches 1 after the list requirements are set and 2 once both
            /// are.
            /// </summary>
            static TaskGroupsAuthorizationSetup()
            {
                TaskGroupsOperations.TaskGroupsListRequirements = new IAuthorizationRequirement[]
                {
                    new TaskGroupsAuthorizationRequirement(TaskGroupsOperationName.TaskGroupsList)
                };
                TaskGroupsOperations.TaskGroupsInitStage = 1;
                TaskGroupsOperations.TaskGroupsManageRequirements = new IAuthorizationRequirement[]
                {
                    new TaskGroupsAuthorizationRequirement(TaskGroupsOperationName.TaskGroupsManage)
                };
                TaskGroupsOperations.TaskGroupsInitStage = 2;
            }
        }
    }
}
