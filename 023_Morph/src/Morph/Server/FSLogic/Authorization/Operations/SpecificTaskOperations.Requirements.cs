namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using Requirements;

/// <summary>
/// Every set here uses SpecificTaskAuthorizationRequirement with one SpecificTaskActionName, so
/// each is a separately grantable right on a specific task. Several field names differ from the
/// action they carry. UpdateRequirements carries TaskModify, ExecutionModifierRequirements carries
/// TaskEnableDisable, ReferenceResetRequirements carries TaskChangeProjectFile, and
/// RemoveRequirements carries TaskDeletion. Read the action name, not the field name, when wiring
/// an endpoint. JournalRequirements here is checked per task. The journal listing in
/// JournalOperations uses a separate requirement type. Running a task is checked in
/// SpecificTaskExecutionOperations and is not covered by any set in this class.
/// </summary>
public partial class SpecificTaskOperations
{
    /// <summary>
    /// Creating a new specific task
    /// </summary>
    public static readonly IAuthorizationRequirement[] CreateRequirements =
        new IAuthorizationRequirement[]
           {
               new SpecificTaskAuthorizationRequirement(OperationNames.SpecificTaskActionName.TaskCreate)
           };

    /// <summary>
    /// Retrieving a task journal for specific scheduled task
    /// </summary>
    public static readonly IAuthorizationRequirement[] JournalRequirements =
        new IAuthorizationRequirement[]
           {
               new SpecificTaskAuthorizationRequirement(OperationNames.SpecificTaskActionName.TaskJournalView)
           };

    /// <summary>
    /// Retrieving a task documentation for specific scheduled task
    /// </summary>
    public static readonly IAuthorizationRequirement[] DocumentationRequirements =
        new IAuthorizationRequirement[]
           {
               new SpecificTaskAuthorizationRequirement(OperationNames.SpecificTaskActionName.TaskDocumentation)
           };

    /// <summary>
    /// Updating a task for a specific scheduled task
    /// </summary>
    public static readonly IAuthorizationRequirement[] UpdateRequirements =
        new IAuthorizationRequirement[]
           {
               new SpecificTaskAuthorizationRequirement(OperationNames.SpecificTaskActionName.TaskModify)
           };

    /// <summary>
    /// Enabling or disabling a specific task
    /// </summary>
    public static readonly IAuthorizationRequirement[] ExecutionModifierRequirements =
        new IAuthorizationRequirement[]
           {
               new SpecificTaskAuthorizationRequirement(OperationNames.SpecificTaskActionName.TaskEnableDisable)
           };

    /// <summary>
    /// Modification of project file of a specific task
    /// </summary>
    public static readonly IAuthorizationRequirement[] ReferenceResetRequirements =
        new IAuthorizationRequirement[]
           {
               new SpecificTaskAuthorizationRequirement(OperationNames.SpecificTaskActionName.TaskChangeProjectFile)
           };

    /// <summary>
    /// Removing a task for a specific scheduled task
    /// </summary>
    public static readonly IAuthorizationRequirement[] RemoveRequirements =
        new IAuthorizationRequirement[]
           {
               new SpecificTaskAuthorizationRequirement(OperationNames.SpecificTaskActionName.TaskDeletion)
           };

    /// <summary>
    /// Manage a trigger for a specific scheduled task
    /// </summary>
    public static readonly IAuthorizationRequirement[] TriggerRequirements =
        new IAuthorizationRequirement[]
           {
               new SpecificTaskAuthorizationRequirement(OperationNames.SpecificTaskActionName.TriggerManage)
           };
}
