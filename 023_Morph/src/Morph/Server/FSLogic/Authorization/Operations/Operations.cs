/*
 * Keeps the authorization requirements for each server operation, grouped by area, in static
 * arrays that code in this assembly can assign and that public read-only properties return. Each
 * property reads its field at call time, so callers see whatever array is stored then, and null
 * before any assignment. The first use of each class sets an int field on another class to 0.
 */
using System;
using App.Connectors;
using Morph.Server.FSLogic.Models.AuthorizationModels;

namespace Morph.Server.FSLogic.Authorization.Operations
{
    [Serializable]
    public abstract class CustomApiServerOperations
    {
        /// <summary>
        /// Internal, so only this assembly can set it. It stays null until something assigns it.
        /// </summary>
        internal static IAuthorizationRequirement[] ConfigurationRequirements;
        internal static int ConfigurationInitState;

        public static IAuthorizationRequirement[] Configuration => ConfigurationRequirements;

        /// <summary>
        /// The runtime runs this once, before the first access to any static member here, so
        /// reading Configuration first sets CustomApiServerSetup.CustomApiServerInit to 0.
        /// </summary>
        static CustomApiServerOperations()
        {
            CustomApiServerSetup.CustomApiServerInit = 0;
        }
    }

    [Serializable]
    public abstract class FilesOperations
    {
        /// <summary>
        /// There is one array per file or folder operation, and the property of the matching name
        /// below returns it unchanged.
        /// </summary>
        internal static IAuthorizationRequirement[] FilesListRequirements;
        internal static IAuthorizationRequirement[] FileUploadRequirements;
        internal static IAuthorizationRequirement[] FileDownloadRequirements;
        internal static IAuthorizationRequirement[] FileRenameRequirements;
        internal static IAuthorizationRequirement[] FileDeletionRequirements;
        internal static IAuthorizationRequirement[] FolderCreateRequirements;
        internal static IAuthorizationRequirement[] FolderRenameRequirements;
        internal static IAuthorizationRequirement[] FolderDeletionRequirements;
        internal static IAuthorizationRequirement[] SeeHiddenFilesAndFoldersRequirements;
        internal static IAuthorizationRequirement[] HideAndUnHideFoldersRequirements;
        internal static int FilesInitState;

        /// <summary>
        /// Returns the stored reference, not a copy, so a later reassignment of the field shows up
        /// on the next read.
        /// </summary>
        public static IAuthorizationRequirement[] FilesList => FilesListRequirements;
        public static IAuthorizationRequirement[] FileUpload => FileUploadRequirements;
        public static IAuthorizationRequirement[] FileDownload => FileDownloadRequirements;
        public static IAuthorizationRequirement[] FileRename => FileRenameRequirements;

        public static IAuthorizationRequirement[] FileDeletion => FileDeletionRequirements;

        public static IAuthorizationRequirement[] FolderCreate => FolderCreateRequirements;

        public static IAuthorizationRequirement[] FolderRename => FolderRenameRequirements;

        public static IAuthorizationRequirement[] FolderDeletion => FolderDeletionRequirements;

        public static IAuthorizationRequirement[] SeeHiddenFilesAndFolders => SeeHiddenFilesAndFoldersRequirements;

        public static IAuthorizationRequirement[] HideAndUnHideFolders => HideAndUnHideFoldersRequirements;

        /// <summary>
        /// Runs once, on first use of any static member, setting FilesSetup.FilesInit to 0 before
        /// that member's value is returned.
        /// </summary>
        static FilesOperations()
        {
            FilesSetup.FilesInit = 0;
        }
    }

    [Serializable]
    public abstract class RemoteFilesOperations
    {
        internal static IAuthorizationRequirement[] AccessRemoteLocationsRequirements;
        internal static int RemoteFilesInitState;

        /// <summary>
        /// Reads AccessRemoteLocationsRequirements at call time and returns null if it was never
        /// assigned.
        /// </summary>
        public static IAuthorizationRequirement[] AccessRemoteLocations => AccessRemoteLocationsRequirements;

        static RemoteFilesOperations()
        {
            RemoteFilesSetup.RemoteFilesInit = 0;
        }
    }

    [Serializable]
    public abstract class SpaceWebConnectorsOperations
    {
        internal static IAuthorizationRequirement[] SpaceWebConnectorsListRequirements;
        internal static int SpaceWebConnectorsInitState;

        public static IAuthorizationRequirement[] SpaceWebConnectorsList => SpaceWebConnectorsListRequirements;

        /// <summary>
        /// The first read of SpaceWebConnectorsList runs this, so
        /// SpaceWebConnectorsRegistrationMarker is 0 before the array is returned.
        /// </summary>
        static SpaceWebConnectorsOperations()
        {
            SpaceWebConnectorsAuthorizationRegistrar.SpaceWebConnectorsRegistrationMarker = 0;
        }
    }
}
