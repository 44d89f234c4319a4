using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using App.Connectors;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace Morph.Server.FSLogic.Authorization.Operations
{
    using ComparisonHelpers = App.Connectors.ComparisonHelpers;

    /// <summary>
    /// Holds the task list and run sets. Unlike the web classes, it is set up through the
    /// TasksAuthorizationSetup flag.
    /// </summary>
    [Serializable]
    [AbstractClass]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public abstract class TasksOperations
    {
        public static IAuthorizationRequirement[] TasksList
        {
            [DebuggerNonUserCode]
            get
            {
                if (TasksInitStage < 1)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return Morph.Server.FSLogic.Authorization.Operations.TasksOperations.TasksListRequirements;
            }
        }

        public static IAuthorizationRequirement[] TasksRun
        {
            [DebuggerNonUserCode]
            get
            {
                if (TasksInitStage < 2)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return Morph.Server.FSLogic.Authorization.Operations.TasksOperations.TasksRunRequirements;
            }
        }

        internal static IAuthorizationRequirement[] TasksListRequirements;

        internal static IAuthorizationRequirement[] TasksRunRequirements;

        /// <summary>
        /// Reading TasksInitFlag triggers the tasks setup type, which fills these fields.
        /// </summary>
        static TasksOperations()
        {
            ComparisonHelpers.TasksAuthorizationSetup.TasksInitFlag = 0;
            _ = ComparisonHelpers.TasksAuthorizationSetup.TasksInitFlag;
        }

        internal static int TasksInitStage;
    }
    /// <summary>
    /// Holds the task group list and manage sets. They are set up through
    /// TaskGroupsAuthorizationSetup.
    /// </summary>
    [Serializable]
    [AbstractClass]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public abstract class TaskGroupsOperations
    {
        public static IAuthorizationRequirement[] TaskGroupsList
        {
            [DebuggerNonUserCode]
            get
            {
                if (TaskGroupsInitStage < 1)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return Morph.Server.FSLogic.Authorization.Operations.TaskGroupsOperations.TaskGroupsListRequirements;
            }
        }

        public static IAuthorizationRequirement[] TaskGroupsManage
        {
            [DebuggerNonUserCode]
            get
            {
                if (TaskGroupsInitStage < 2)
                {
                    LanguagePrimitives.IntrinsicFunctions.FailStaticInit();
                }
                return Morph.Server.FSLogic.Authorization.Operations.TaskGroupsOperations.TaskGroupsManageRequirements;
            }
        }

        internal static IAuthorizationRequirement[] TaskGroupsListRequirements;

        internal static IAuthorizationRequirement[] TaskGroupsManageRequirements;

        /// <summary>
        /// Reading TaskGroupsInitFlag triggers the task group setup type, which fills these fields.
        /// </summary>
        static TaskGroupsOperations()
        {
            ComparisonHelpers.TaskGroupsAuthorizationSetup.TaskGroupsInitFlag = 0;
            _ = ComparisonHelpers.TaskGroupsAuthorizationSetup.TaskGroupsInitFlag;
        }

        internal static int TaskGroupsInitStage;
    }
}
