/*
 * Fills the task requirement lists for listing and running tasks, each an array with one
 * requirement carrying that operation's name.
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
        internal static class TasksAuthorizationSetup
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal static int TasksInitFlag;

            /// <summary>
            /// Runs once on first use of the class, such as reading TasksInitFlag; TasksInitStage
            /// becomes 1 after the list requirements and 2 after the run requirements, showing how
            /// far setup got.
            /// </summary>
            static TasksAuthorizationSetup()
            {
                TasksOperations.TasksListRequirements = new IAuthorizationRequirement[]
                {
                    new TasksAuthorizationRequirement(TaskOperationName.TasksList)
                };
                TasksOperations.TasksInitStage = 1;
                TasksOperations.TasksRunRequirements = new IAuthorizationRequirement[]
                {
                    new TasksAuthorizationRequirement(TaskOperationName.TasksRun)
                };
                TasksOperations.TasksInitStage = 2;
            }
        }
    }
}
