/*
 * Decides whether a caller may perform connector, file-picker, remote-files, SFTP and file
 * operations inside a space, based on the caller's effective permissions. Each rule group pairs an
 * FSharpFunc closure class with a static evaluator that its Invoke calls. The closure's
 * constructor captures the handler context, the requirement and usually the space resource. Invoke
 * looks up the caller's permissions for the resource's space and calls the evaluator only when an
 * entry exists, passing along the option it has already checked. Every path here yields either
 * Authorize or NotApplicable wrapped in a Ply, so a failed check withholds authorization rather
 * than issuing a denial.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Ply;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.AuthorizationModels;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Authorization.Resources;


namespace App.Connectors
{
  /// <summary>
  /// Connector rules: every operation first needs RepositoryReadConnectors, and all but listing and
  /// copying add an either-or set of management permissions.
  /// </summary>
  internal static class SpaceSharedConnectorRules
  {
    /// <summary>
    /// Closure whose fields are set once by the constructor and read when Invoke runs. The Unit
    /// argument is ignored, so the permission lookup happens when the function is applied, not when
    /// it is constructed.
    /// </summary>
    [Serializable]
    internal sealed class SpaceSharedConnectorCheck : FSharpFunc<Unit, Ply<RequirementResult>>
    {
      public AuthorizationHandlerContext context;
      public SpaceSharedConnectorAuthorizationRequirement requirement;
      public SpaceResource resource;
      [DebuggerNonUserCode]
      internal SpaceSharedConnectorCheck(AuthorizationHandlerContext context, SpaceSharedConnectorAuthorizationRequirement requirement, SpaceResource resource)
      {
        
        this.context = context;
        this.requirement = requirement;
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar)
      {
        // F# represents None as null at runtime, so the reference check below separates "no
        // permissions recorded for this space" from Some.
        FSharpOption<SpaceEffectivePermissions> permissions = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);
        // On None the empty branch falls through to NotApplicable. On Some the already-checked
        // option is passed on, with null standing for the F# unit argument.
        if (object.ReferenceEquals(permissions, null))
        {
        }
        else
          return SpaceSharedConnectorRules.EvaluateSpaceSharedConnector(requirement, permissions, null);
        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }

    /// <summary>
    /// Maps the operation tag to a permission formula and returns Authorize when it holds,
    /// otherwise NotApplicable. Precondition: matchValue must be Some, as Invoke guarantees; with
    /// None the Value access below would fail.
    /// </summary>
    internal static Ply<RequirementResult> EvaluateSpaceSharedConnector(SpaceSharedConnectorAuthorizationRequirement requirement, FSharpOption<SpaceEffectivePermissions> matchValue, Unit unitVar)
    {
      var effectivePermsInSpace = matchValue.Value;
      var operation = requirement.operationName;
      bool authorized;
      switch (operation.Tag)
      {
        case SharedConnectorOperationName.Tags.CopyToClipboardConnector:
          // Copy needs both read and copy. For example, a caller with only
          // RepositoryReadConnectors gets NotApplicable here, although ListConnectors would
          // authorize them.
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryReadConnectors) && effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryCopyConnectors);
          break;
        case SharedConnectorOperationName.Tags.ListConnectors:
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryReadConnectors);
          break;
        case SharedConnectorOperationName.Tags.CreateConnector:
          // Create and Delete share one formula: read plus either create/edit/delete or
          // configure-base-settings.
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryReadConnectors) && (effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryCreateEditDeleteConnectors) || effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryConfigureBaseSettings));
          break;
        case SharedConnectorOperationName.Tags.DeleteConnector:
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryReadConnectors) && (effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryCreateEditDeleteConnectors) || effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryConfigureBaseSettings));
          break;
        case SharedConnectorOperationName.Tags.UpdateConnector:
          // Update accepts the widest set: read plus any one of four management permissions. For
          // example, read plus RepositoryAuthorizePerUser authorizes Update but not Create.
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryReadConnectors) && (effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryCreateEditDeleteConnectors) || effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryConfigureBaseSettings) || effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryAuthorizePerSpace) || effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryAuthorizePerUser));
          break;
        case SharedConnectorOperationName.Tags.ConfigureBaseSettings:
          // ConfigureBaseSettings, AuthorizePerSpace and the per-user default are each granted by
          // their own permission or by RepositoryCreateEditDeleteConnectors, always together with
          // read.
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryReadConnectors) && (effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryConfigureBaseSettings) || effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryCreateEditDeleteConnectors));
          break;
        case SharedConnectorOperationName.Tags.AuthorizePerSpace:
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryReadConnectors) && (effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryAuthorizePerSpace) || effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryCreateEditDeleteConnectors));
          break;
        // Every tag not listed above takes this branch and is judged by the per-user rule.
        default:
          // case 7:
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryReadConnectors) && (effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryAuthorizePerUser) || effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.RepositoryCreateEditDeleteConnectors));
          break;
      }
      // A missing permission yields NotApplicable; this evaluator never returns an explicit
      // denial.
      if (authorized)
        return new Ply<RequirementResult>(RequirementResult.Authorize);
      return new Ply<RequirementResult>(RequirementResult.NotApplicable);
    }
  }

  /// <summary>
  /// File-picker rules are keyed by scope strings. These are compared with ordinal, case-sensitive
  /// string.Equals, so a scope spelled in different case matches nothing and is not authorized.
  /// </summary>
  internal static class FilePickerInSpaceRules
  {
    /// <summary>
    /// In-space picker closure; unlike the other checks, it can authorize before consulting any
    /// space permissions.
    /// </summary>
    [Serializable]
    internal sealed class FilePickerInSpaceCheck : FSharpFunc<Unit, Ply<RequirementResult>>
    {
      public AuthorizationHandlerContext context;
      public FilePickerInSpaceAuthorizationRequirement requirement;
      public SpaceResource resource;
      [DebuggerNonUserCode]
      internal FilePickerInSpaceCheck(AuthorizationHandlerContext context, FilePickerInSpaceAuthorizationRequirement requirement, SpaceResource resource)
      {        
        this.context = context;
        this.requirement = requirement;
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar)
      {
        // An ephemeral session with IsServerWebAdmin set may pick any folder before any space lookup, so this
        // grant holds even when the user has no permissions recorded for the space.
        if (context.effectivePermissions.EphemeralPermissions.IsServerWebAdmin && string.Equals(requirement.filePickerScope, "spacelocation_any_folder"))
          return new Ply<RequirementResult>(RequirementResult.Authorize);
        // If the admin shortcut does not apply, the usual lookup and dispatch follow. A web admin
        // asking for any other scope is judged by space permissions like anyone else.
        FSharpOption<SpaceEffectivePermissions> permissions = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);
        if (object.ReferenceEquals(permissions, null))
        {
        }
        else
          return FilePickerInSpaceRules.EvaluateFilePickerInSpace(resource, requirement, permissions, null);
        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }

    /// <summary>
    /// Picker check for scopes not tied to a space: it reads only the ephemeral IsServerWebAdmin
    /// flag and captures no resource.
    /// </summary>
    [Serializable]
    internal sealed class FilePickerNoSpaceCheck : FSharpFunc<Unit, Ply<RequirementResult>>
    {
      public AuthorizationHandlerContext context;
      public FilePickerNoSpaceAuthorizationRequirement requirement;
      [DebuggerNonUserCode]
      internal FilePickerNoSpaceCheck(AuthorizationHandlerContext context, FilePickerNoSpaceAuthorizationRequirement requirement)
      {        
        this.context = context;
        this.requirement = requirement;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar)
      {
        bool isEphemeral = context.effectivePermissions.EphemeralPermissions.IsServerWebAdmin;
        bool authorized;
        // The three known scopes all reduce to that one flag. Any other scope is refused even for
        // a web admin; for example, "spacelocation_any_folder" here gives NotApplicable.
        if (string.Equals(requirement.filePickerScope, "repository"))
          authorized = isEphemeral;
        else if (string.Equals(requirement.filePickerScope, "computer_folder"))
          authorized = isEphemeral;
        else if (string.Equals(requirement.filePickerScope, "license_key"))
          authorized = isEphemeral;
        else
          authorized = false;
        if (authorized)
          return new Ply<RequirementResult>(RequirementResult.Authorize);
        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }

    /// <summary>
    /// Evaluates in-space picker scopes. The resource is passed in because two scopes depend on the
    /// space's ApiServer feature toggle rather than on the caller's role.
    /// </summary>
    internal static Ply<RequirementResult> EvaluateFilePickerInSpace(SpaceResource resource, FilePickerInSpaceAuthorizationRequirement requirement, FSharpOption<SpaceEffectivePermissions> matchValue, Unit unitVar)
    {
      var effectivePermsInSpace = matchValue.Value;
      // The scopes are "spacelocation_any_file" and "spacelocation_public_folder" (task or catalog
      // permission), "morph_projects_root" (also web automation), "apiserver_morph_projects"
      // (feature toggle only) and "spacelocation_any_folder". Any other string is unauthorized.
      var scope = requirement.filePickerScope;
      bool authorized;
      // Any-folder is granted by a task or catalog permission, or whenever the space's ApiServer
      // toggle is not Disabled. So a caller with a space entry but none of these permissions still
      // passes when the API server is enabled.
      if (string.Equals(scope, "spacelocation_any_folder"))
        authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.TasksSeeAndRun) || effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.CatalogReadAssets) || resource.serverSpace.SpaceFeatures.ApiServer.@switch.Tag != Morph.Server.FSLogic.Models.Spaces.SpaceFeatureToggle.Tags.Disabled;
      else if (string.Equals(scope, "spacelocation_any_file"))
        authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.TasksSeeAndRun) || effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.CatalogReadAssets);
      else if (string.Equals(scope, "apiserver_morph_projects"))
        authorized = resource.serverSpace.SpaceFeatures.ApiServer.@switch.Tag != Morph.Server.FSLogic.Models.Spaces.SpaceFeatureToggle.Tags.Disabled;
      else if (string.Equals(scope, "morph_projects_root"))
        authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.TasksSeeAndRun) || effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.CatalogReadAssets) || effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.WebAutomationViewAddEditDeleteWebTasks);
      else if (string.Equals(scope, "spacelocation_public_folder"))
        authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.TasksSeeAndRun) || effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.CatalogReadAssets);
      else
        authorized = false;
      // The "apiserver_morph_projects" scope ignores the caller's permissions, yet it is reached
      // only after Invoke found a permission entry for the space.
      if (authorized)
        return new Ply<RequirementResult>(RequirementResult.Authorize);
      return new Ply<RequirementResult>(RequirementResult.NotApplicable);
    }
  }

  /// <summary>
  /// Remote-files rule: a single permission and no requirement object, so the kind of operation
  /// never affects the result.
  /// </summary>
  internal static class RemoteFilesAccessRules
  {
    [Serializable]
    internal sealed class RemoteFilesAccessCheck : FSharpFunc<Unit, Ply<RequirementResult>>
    {
      public AuthorizationHandlerContext context;
      public SpaceResource resource;
      [DebuggerNonUserCode]
      internal RemoteFilesAccessCheck(AuthorizationHandlerContext context, SpaceResource resource)
      {        
        this.context = context;
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar)
      {
        // The decision is made inline rather than in a separate evaluator.
        // RemoteFilesLocationsAccess authorizes; a missing permission and a missing space entry
        // both yield NotApplicable.
        FSharpOption<SpaceEffectivePermissions> permissions = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);
        if (!object.ReferenceEquals(permissions, null))
        {
          SpaceEffectivePermissions spacePermissions = permissions.Value;
          if (spacePermissions.effectivePermissions.Contains(SpaceRolePermission.RemoteFilesLocationsAccess))
            return new Ply<RequirementResult>(RequirementResult.Authorize);
          return new Ply<RequirementResult>(RequirementResult.NotApplicable);
        }
        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }
  }

  /// <summary>
  /// SFTP rules: every operation needs SftpServerList, and all except listing add a second
  /// permission.
  /// </summary>
  internal static class SftpServerRules
  {
    [Serializable]
    internal sealed class SftpServerCheck : FSharpFunc<Unit, Ply<RequirementResult>>
    {
      public AuthorizationHandlerContext context;
      public SftpServerAuthorizationRequirement requirement;
      public SpaceResource resource;
      [DebuggerNonUserCode]
      internal SftpServerCheck(AuthorizationHandlerContext context, SftpServerAuthorizationRequirement requirement, SpaceResource resource)
      {        
        this.context = context;
        this.requirement = requirement;
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar)
      {
        // With no entry for the space, the result is NotApplicable without the operation being
        // examined.
        FSharpOption<SpaceEffectivePermissions> permissions = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);
        if (object.ReferenceEquals(permissions, null))
        {
        }
        else
          return SftpServerRules.EvaluateSftpServer(requirement, permissions, null);
        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }

    /// <summary>
    /// Same contract as the connector evaluator: matchValue must be Some, and each operation tag
    /// selects one formula.
    /// </summary>
    internal static Ply<RequirementResult> EvaluateSftpServer(SftpServerAuthorizationRequirement requirement, FSharpOption<SpaceEffectivePermissions> matchValue, Unit unitVar)
    {
      var effectivePermsInSpace = matchValue.Value;
      var operation = requirement.operationName;
      bool authorized;
      switch (operation.Tag)
      {
        case SftpServerOperationName.Tags.CreateDirectory:
          // Every mutating operation (creating, deleting or renaming a directory, and deleting,
          // creating or uploading a file) requires SftpServerUploadAndDelete on top of list.
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.SftpServerList) && effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.SftpServerUploadAndDelete);
          break;
        case SftpServerOperationName.Tags.ListFileAndDirectories:
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.SftpServerList);
          break;
        case SftpServerOperationName.Tags.DeleteDirectory:
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.SftpServerList) && effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.SftpServerUploadAndDelete);
          break;
        case SftpServerOperationName.Tags.RenameDirectory:
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.SftpServerList) && effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.SftpServerUploadAndDelete);
          break;
        case SftpServerOperationName.Tags.DeleteFile:
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.SftpServerList) && effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.SftpServerUploadAndDelete);
          break;
        case SftpServerOperationName.Tags.CreateFile:
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.SftpServerList) && effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.SftpServerUploadAndDelete);
          break;
        case SftpServerOperationName.Tags.UploadFile:
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.SftpServerList) && effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.SftpServerUploadAndDelete);
          break;
        case SftpServerOperationName.Tags.RetrieveFile:
          // Retrieval is the only operation that uses SftpServerDownload. A caller with list plus
          // upload-and-delete but no download cannot retrieve files, while list plus download
          // allows retrieval but no uploads.
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.SftpServerList) && effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.SftpServerDownload);
          break;
        // Every tag not listed above is judged like a mutating operation and needs list plus
        // upload-and-delete.
        default:
          // case 8:
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.SftpServerList) && effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.SftpServerUploadAndDelete);
          break;
      }
      if (authorized)
        return new Ply<RequirementResult>(RequirementResult.Authorize);
      return new Ply<RequirementResult>(RequirementResult.NotApplicable);
    }
  }

  /// <summary>
  /// File rules: unlike connectors and SFTP, there is no common base permission, and each operation
  /// checks download or upload-and-delete directly.
  /// </summary>
  internal static class FilesRules
  {
    [Serializable]
    internal sealed class FilesCheck : FSharpFunc<Unit, Ply<RequirementResult>>
    {
      public AuthorizationHandlerContext context;
      public FilesAuthorizationRequirement requirement;
      public SpaceResource resource;
      [DebuggerNonUserCode]
      internal FilesCheck(AuthorizationHandlerContext context, FilesAuthorizationRequirement requirement, SpaceResource resource)
      {        
        this.context = context;
        this.requirement = requirement;
        this.resource = resource;
      }

      public override Ply<RequirementResult> Invoke(Unit unitVar)
      {
        FSharpOption<SpaceEffectivePermissions> permissions = context.effectivePermissions.TryGetForSpaceOption(resource.serverSpace);
        if (object.ReferenceEquals(permissions, null))
        {
        }
        else
          return FilesRules.EvaluateFiles(requirement, permissions, null);
        // Reached only on None; the requested file operation is not examined in that case.
        return new Ply<RequirementResult>(RequirementResult.NotApplicable);
      }
    }

    /// <summary>
    /// Requires matchValue to be Some, as FilesCheck.Invoke ensures, and maps each file operation
    /// tag to its formula.
    /// </summary>
    internal static Ply<RequirementResult> EvaluateFiles(FilesAuthorizationRequirement requirement, FSharpOption<SpaceEffectivePermissions> matchValue, Unit unitVar)
    {
      var effectivePermsInSpace = matchValue.Value;
      var operation = requirement.operationName;
      bool authorized;
      switch (operation.Tag)
      {
        // Listing accepts either permission. So an upload-only caller can list but not download,
        // and a download-only caller can list but not upload.
        case FilesOperationName.Tags.FilesList:
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.FilesDownload) || effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.FilesUploadAndDelete);
          break;
        case FilesOperationName.Tags.FileUpload:
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.FilesUploadAndDelete);
          break;
        case FilesOperationName.Tags.FileDownload:
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.FilesDownload);
          break;
        case FilesOperationName.Tags.FileRename:
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.FilesUploadAndDelete);
          break;
        case FilesOperationName.Tags.FileDeletion:
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.FilesUploadAndDelete);
          break;
        case FilesOperationName.Tags.SeeHiddenFilesAndFolders:
          // Seeing hidden items and hiding or unhiding both need FilesSeeHideUnHideFolders plus at
          // least one basic file permission. The hide permission alone gives NotApplicable.
          authorized = (effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.FilesDownload) || effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.FilesUploadAndDelete)) && effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.FilesSeeHideUnHideFolders);
          break;
        case FilesOperationName.Tags.HideAndUnHideFolders:
          authorized = (effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.FilesDownload) || effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.FilesUploadAndDelete)) && effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.FilesSeeHideUnHideFolders);
          break;
        // Folder creation and renaming, like file rename and deletion, need only
        // FilesUploadAndDelete.
        case FilesOperationName.Tags.FolderCreate:
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.FilesUploadAndDelete);
          break;
        case FilesOperationName.Tags.FolderRename:
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.FilesUploadAndDelete);
          break;
        // Every tag not listed above takes this branch and needs FilesUploadAndDelete.
        default:
          // case 9:
          authorized = effectivePermsInSpace.effectivePermissions.Contains(SpaceRolePermission.FilesUploadAndDelete);
          break;
      }
      if (authorized)
        return new Ply<RequirementResult>(RequirementResult.Authorize);
      return new Ply<RequirementResult>(RequirementResult.NotApplicable);
    }
  }
}
