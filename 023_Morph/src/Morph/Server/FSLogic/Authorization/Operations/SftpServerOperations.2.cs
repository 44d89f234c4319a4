/*
 * Maps each SFTP server directory and file action to its own requirement set, a one-element array
 * holding an SftpServerAuthorizationRequirement for one SftpServerOperationName value. Directory
 * actions come first, then file actions. The arrays are made once when the type initializes and
 * every caller reuses them.
 */
namespace Morph.Server.FSLogic.Authorization.Operations;

using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

public partial class SftpServerOperations {
  #region Operations

  public readonly static IAuthorizationRequirement[] CreateDirectory = [new SftpServerAuthorizationRequirement(SftpServerOperationName.CreateDirectory)];

  public readonly static IAuthorizationRequirement[] DeleteDirectory = [new SftpServerAuthorizationRequirement(SftpServerOperationName.DeleteDirectory)];

  public readonly static IAuthorizationRequirement[] RenameDirectory = [new SftpServerAuthorizationRequirement(SftpServerOperationName.RenameDirectory)];

  /// <summary>
  /// Despite the field name, the operation is ListFileAndDirectories, so the name it checks
  /// includes files as well as directories.
  /// </summary>
  public readonly static IAuthorizationRequirement[] ListDirectories = [new SftpServerAuthorizationRequirement(SftpServerOperationName.ListFileAndDirectories)];


  public readonly static IAuthorizationRequirement[] DeleteFile = [new SftpServerAuthorizationRequirement(SftpServerOperationName.DeleteFile)];

  /// <summary>
  /// Creating a file and uploading one are separate operation names.
  /// </summary>
  public readonly static IAuthorizationRequirement[] CreateFile = [new SftpServerAuthorizationRequirement(SftpServerOperationName.CreateFile)];

  public readonly static IAuthorizationRequirement[] UploadFile = [new SftpServerAuthorizationRequirement(SftpServerOperationName.UploadFile)];

  public readonly static IAuthorizationRequirement[] RetrieveFile = [new SftpServerAuthorizationRequirement(SftpServerOperationName.RetrieveFile)];

  public readonly static IAuthorizationRequirement[] RenameFile = [new SftpServerAuthorizationRequirement(SftpServerOperationName.RenameFile)];
  #endregion
}
