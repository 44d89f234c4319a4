namespace Morph.Server.FSLogic.Authorization.Operations;

using Models.AuthorizationModels;
using OperationNames;
using Requirements;

/// <summary>
/// Task requirements related to execution actions including execution with parameters
/// </summary>
public partial class SpecificTaskExecutionOperations
{
    /// <summary>
    /// Task execution requirements
    /// </summary>
    public static readonly IAuthorizationRequirement[] TaskExecutionRequirements =
       new IAuthorizationRequirement[]
          {
              new SpecificTaskExecutionRequirement(SpecificTaskExecutionOption.TaskExecution)
          };

    /// <summary>
    /// Task execution with parameters requirements
    /// </summary>
    public static readonly IAuthorizationRequirement[] TaskExecutionWithParametersRequirements =
       new IAuthorizationRequirement[]
          {
              new SpecificTaskExecutionRequirement(SpecificTaskExecutionOption.TaskExecutionWithParameters)
          };
}
