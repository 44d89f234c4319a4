/*
 * Defines one requirement set per issue action, from listing and creating through archiving,
 * restoring, snoozing, forwarding and deleting, plus reading and writing issue settings. Each is a
 * one-element array with an IssueAuthorizationRequirement for the matching IssuesOperationName,
 * built once when the type is initialized.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

public partial class IssuesOperations
{

  public readonly static IAuthorizationRequirement[] IssuesListRequirements = [new IssueAuthorizationRequirement(IssuesOperationName.IssuesList)];

  public readonly static IAuthorizationRequirement[] IssuesCreateRequirements = [new IssueAuthorizationRequirement(IssuesOperationName.IssuesCreate)];

  /// <summary>
  /// Archive and restore have separate names, and both are distinct from delete.
  /// </summary>
  public readonly static IAuthorizationRequirement[] IssuesArchiveRequirements = [new IssueAuthorizationRequirement(IssuesOperationName.IssuesArchive)];

  public readonly static IAuthorizationRequirement[] IssuesRestoreRequirements = [new IssueAuthorizationRequirement(IssuesOperationName.IssuesRestore)];

  /// <summary>
  /// Modify is separate from snooze and forward, which each carry their own name.
  /// </summary>
  public readonly static IAuthorizationRequirement[] IssuesModifyRequirements = [new IssueAuthorizationRequirement(IssuesOperationName.IssuesModify)];

  public readonly static IAuthorizationRequirement[] IssuesSnoozeRequirements = [new IssueAuthorizationRequirement(IssuesOperationName.IssuesSnooze)];

  public readonly static IAuthorizationRequirement[] IssuesForwardRequirements = [new IssueAuthorizationRequirement(IssuesOperationName.IssuesForward)];

  public readonly static IAuthorizationRequirement[] IssuesDeleteRequirements = [new IssueAuthorizationRequirement(IssuesOperationName.IssuesDelete)];

  /// <summary>
  /// Reading and writing settings use different operation names.
  /// </summary>
  public readonly static IAuthorizationRequirement[] IssuesGetSettingsRequirements = [new IssueAuthorizationRequirement(IssuesOperationName.IssuesGetSettings)];

  public readonly static IAuthorizationRequirement[] IssuesSetSettingsRequirements = [new IssueAuthorizationRequirement(IssuesOperationName.IssuesSetSettings)];
}
