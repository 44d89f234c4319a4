using System.Diagnostics;
using Morph.Server.FSLogic.Authorization.OperationNames;
using Morph.Server.FSLogic.Authorization.Operations;
using Morph.Server.FSLogic.Authorization.Requirements;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace App.Connectors
{
    // The first-use setups that the operation classes of Operations.cs touch from their static
    // constructors: each fills its class's requirement lists, one operation name each (as the copies
    // CustomApiServerOperations.cs, FilesOperations.cs, RemoteFilesOperations.cs and
    // SpaceWebConnectorsOperations.cs build them), and marks them as set.

    internal static class CustomApiServerSetup
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int CustomApiServerInit;

        static CustomApiServerSetup()
        {
            CustomApiServerOperations.ConfigurationRequirements = new IAuthorizationRequirement[] { new CustomApiServerAuthorizationRequirement(CustomApiServerOperationName.Configuration) };
            CustomApiServerOperations.ConfigurationInitState = 1;
        }
    }

    internal static class FilesSetup
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int FilesInit;

        static FilesSetup()
        {
            FilesOperations.FilesListRequirements = new IAuthorizationRequirement[] { new FilesAuthorizationRequirement(FilesOperationName.FilesList) };
            FilesOperations.FileUploadRequirements = new IAuthorizationRequirement[] { new FilesAuthorizationRequirement(FilesOperationName.FileUpload) };
            FilesOperations.FileDownloadRequirements = new IAuthorizationRequirement[] { new FilesAuthorizationRequirement(FilesOperationName.FileDownload) };
            FilesOperations.FileRenameRequirements = new IAuthorizationRequirement[] { new FilesAuthorizationRequirement(FilesOperationName.FileRename) };
            FilesOperations.FileDeletionRequirements = new IAuthorizationRequirement[] { new FilesAuthorizationRequirement(FilesOperationName.FileDeletion) };
            FilesOperations.FolderCreateRequirements = new IAuthorizationRequirement[] { new FilesAuthorizationRequirement(FilesOperationName.FolderCreate) };
            FilesOperations.FolderRenameRequirements = new IAuthorizationRequirement[] { new FilesAuthorizationRequirement(FilesOperationName.FolderRename) };
            FilesOperations.FolderDeletionRequirements = new IAuthorizationRequirement[] { new FilesAuthorizationRequirement(FilesOperationName.FolderDeletion) };
            FilesOperations.SeeHiddenFilesAndFoldersRequirements = new IAuthorizationRequirement[] { new FilesAuthorizationRequirement(FilesOperationName.SeeHiddenFilesAndFolders) };
            FilesOperations.HideAndUnHideFoldersRequirements = new IAuthorizationRequirement[] { new FilesAuthorizationRequirement(FilesOperationName.HideAndUnHideFolders) };
            FilesOperations.FilesInitState = 10;
        }
    }

    internal static class RemoteFilesSetup
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int RemoteFilesInit;

        static RemoteFilesSetup()
        {
            RemoteFilesOperations.AccessRemoteLocationsRequirements = new IAuthorizationRequirement[] { new RemoteFilesAuthorizationRequirement(RemoteFilesOperationName.AccessRemoteLocations) };
            RemoteFilesOperations.RemoteFilesInitState = 1;
        }
    }

    internal static class SpaceWebConnectorsAuthorizationRegistrar
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int SpaceWebConnectorsRegistrationMarker;

        static SpaceWebConnectorsAuthorizationRegistrar()
        {
            SpaceWebConnectorsOperations.SpaceWebConnectorsListRequirements = new IAuthorizationRequirement[] { new SpaceWebConnectorsAuthorizationRequirement(SpaceWebConnectorsOperationName.SpaceWebConnectorsList) };
            SpaceWebConnectorsOperations.SpaceWebConnectorsInitState = 1;
        }
    }
}
