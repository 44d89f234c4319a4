/*
 * Lists the requirement sets for file and folder actions. Each field is a one-element array
 * holding a FilesAuthorizationRequirement for one FilesOperationName value. Files and folders have
 * separate rename and deletion names, so a check for a file action does not stand in for the
 * folder one.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

public class FilesOperations
{
  #region Operations

  /// <summary>
  /// readonly fixes which array each field holds; the single element inside it is still writable.
  /// </summary>
  public readonly static IAuthorizationRequirement[] FilesListRequirements = [new FilesAuthorizationRequirement(FilesOperationName.FilesList)];

  public readonly static IAuthorizationRequirement[] FileUploadRequirements = [new FilesAuthorizationRequirement(FilesOperationName.FileUpload)];

  public readonly static IAuthorizationRequirement[] FileDownloadRequirements = [new FilesAuthorizationRequirement(FilesOperationName.FileDownload)];

  public readonly static IAuthorizationRequirement[] FileRenameRequirements = [new FilesAuthorizationRequirement(FilesOperationName.FileRename)];

  public readonly static IAuthorizationRequirement[] FileDeletionRequirements = [new FilesAuthorizationRequirement(FilesOperationName.FileDeletion)];

  public readonly static IAuthorizationRequirement[] FolderCreateRequirements = [new FilesAuthorizationRequirement(FilesOperationName.FolderCreate)];

  public readonly static IAuthorizationRequirement[] FolderRenameRequirements = [new FilesAuthorizationRequirement(FilesOperationName.FolderRename)];

  public readonly static IAuthorizationRequirement[] FolderDeletionRequirements = [new FilesAuthorizationRequirement(FilesOperationName.FolderDeletion)];

  /// <summary>
  /// Seeing hidden entries is its own operation, apart from listing, so the listing set does not
  /// name it.
  /// </summary>
  public readonly static IAuthorizationRequirement[] SeeHiddenFilesAndFoldersRequirements = [new FilesAuthorizationRequirement(FilesOperationName.SeeHiddenFilesAndFolders)];

  /// <summary>
  /// One name covers both hiding and unhiding; there is no separate requirement for each direction.
  /// </summary>
  public readonly static IAuthorizationRequirement[] HideAndUnHideFoldersRequirements = [new FilesAuthorizationRequirement(FilesOperationName.HideAndUnHideFolders)];


  #endregion
}
