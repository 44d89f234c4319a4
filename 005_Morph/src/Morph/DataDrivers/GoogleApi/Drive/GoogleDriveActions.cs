using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using Renmerix.DataDrivers.GoogleApi.Drive;
using JetBrains.Annotations;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using File = Google.Apis.Drive.v3.Data.File;

namespace Morph.DataDrivers.GoogleApi.Drive {
  public class GoogleDriveActions:IDisposable {
    /// <summary>
    /// Creates GoogleDriveActions from the specified data connectors
    /// </summary>
    /// <param name="connector">The connector.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns></returns>
    public static Task<GoogleDriveActions> CreateAsync(
      GoogleDriveDataConnector connector,
      CancellationToken cancellationToken
    ) {
      return CreateAsync(
        connector,
        connector.UseSharedDrive,
        connector.SharedDriveName,
        cancellationToken
      );
    }

    /// <summary>
		/// Asynchronously creates an instance of <see cref="GoogleDriveActions"/>
    /// </summary>
    /// <param name="connector"></param>
    /// <param name="useSharedDrive">specifies whether root path should be resolved in the shared drive.</param>
    /// <param name="sharedDriveName">specifies which shard drive to use when root path resolved in the shared drive.</param>    
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public static async Task<GoogleDriveActions> CreateAsync(
      GoogleDriveDataConnector connector,
      bool useSharedDrive,
      string sharedDriveName,      
      CancellationToken cancellationToken
    ) {
      UserCredential userCredential = await connector.ResolveCredentialsAsync(cancellationToken);
      DriveService service = GoogleDriveUtil.CreateDriveService(userCredential);
      // Failing creation disposes the service that was made above, since no instance will own it.
      try {
      // The shared drive choice is turned into a root folder id once; every path is resolved from
      // it.
      string driveRootFolderId = await GoogleDriveUtil.ResolveDriveIdAsync(
        service, 
        useSharedDrive,
        sharedDriveName,
        cancellationToken
			);
				return await CreateAsync(service, driveRootFolderId, cancellationToken);
      } catch (Exception) {
        service.Dispose();
        // The original exception is rethrown unchanged after cleanup.
        throw;
      }
		}

		#region Create instance
		/// <summary>
		/// Asynchronously creates an instance of <see cref="GoogleDriveActions"/>
		/// </summary>
		/// <param name="service">The service.</param>
		/// <param name="useSharedDrive">if true, then the specified shared drive is used as a root folder.</param>
		/// <param name="sharedDriveName">determines which shared drive will be used as a root drive if <paramref name="useSharedDrive"/> is true</param>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException"></exception>
		public static async Task<GoogleDriveActions> CreateAsync(
      DriveService service,
      bool useSharedDrive,
      string sharedDriveName,
      CancellationToken cancellationToken
    ) {
      string driveRootFolderId = await GoogleDriveUtil.ResolveDriveIdAsync(
        service, 
        useSharedDrive,
        sharedDriveName,
        cancellationToken);
      return await CreateAsync(service, driveRootFolderId, cancellationToken);
    }

		/// <summary>
		/// Creates an instance of <see cref="GoogleDriveActions"/>
		/// </summary>
		/// <param name="service">The service.</param>
		/// <param name="rootFolderId">The root folder.</param>
		/// <returns></returns>
		public static async Task<GoogleDriveActions> CreateAsync(
      DriveService service, 
      string rootFolderId, 
      CancellationToken cancellationToken
    ) {
      // The resolver is built against the root id before the instance exists. Any failure there
      // means no instance is returned.
      GoogleDrivePathResolver pathManager = await GoogleDrivePathResolver.Create(
        service, 
        rootFolderId, 
        cancellationToken
      );
      // The returned instance owns the service and disposes it in Dispose.
      return new GoogleDriveActions(service, rootFolderId, pathManager);
		}

		// private CTOR
		private GoogleDriveActions(DriveService service, string driveRootFolderId, GoogleDrivePathResolver pathManager) {
      // The checks guard the private constructor, so every factory path goes through them.
      if (service == null) {
        throw new ArgumentNullException(nameof(service));
      }
      // An empty root id is rejected here, which keeps driveRootFolderId non-empty for the life of
      // the instance.
      StringUtil.EnsureNonEmptyStringArgument(driveRootFolderId, nameof(driveRootFolderId));
      if (pathManager == null) {
        throw new ArgumentNullException(nameof(pathManager));
      }
			this.service = service;
      this.driveRootFolderId = driveRootFolderId;
			this.pathManager = pathManager;
		}
    #endregion // Create instance
    
    public void Dispose() {
      // The service passed to the factories is disposed here too, including a service the caller
      // created.
      service?.Dispose();
    }

    // ------------------- GETTERS ----------------------------

    /// <summary>
    /// Gets info about the specified path 
    /// </summary>
    /// <param name="path">Google Drive path</param>
		/// <param name="cancellationToken"></param>
		/// <returns>
		/// The path history. Individual paths are processed as follows:
		/// 1) If the path is not found (e.g. point to non-existing folder), then <see cref="GoogleDrivePathInfo.Exists"/> set to false
		/// 2) If the path is ambiguous, then <see cref="GoogleDrivePathInfo.Exists"/> set to true and <see cref="GoogleDrivePathInfo.IsUniquePath"/> set to false
		/// 3) Otherwise (the path is found and unique) then <see cref="GoogleDrivePathInfo.Exists"/> set to true and <see cref="GoogleDrivePathInfo.IsUniquePath"/> set to true
		/// </returns>
		///<exception cref="ArgumentNullException">If drive or path are null</exception>
    ///<exception cref="ArgumentException">If path contains wrong characters or overly long</exception>
    ///<exception cref="DriveOperationException">Drive problems - e.g. failed to connect to drive, operation timeout etc.</exception>
    public Task<GoogleDrivePathInfo> GetPathInfo(string path, CancellationToken cancellationToken) {
      return pathManager.GetPathInfo(service, path, cancellationToken);
    }

		/// <summary>
		/// Returns shared drives list.
		/// </summary>
		/// <param name="connector"></param>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException"></exception>
		public static async Task<IList<string>> GetSharedDrivesList(
      GoogleDriveDataConnector connector, 
      CancellationToken cancellationToken
    ) {
      if (connector == null) {
        throw new ArgumentNullException(nameof(connector));
      }
      // Credentials are resolved on each call; this method does not reuse an existing instance's
      // service.
      UserCredential userCredential = await connector.ResolveCredentialsAsync(cancellationToken);
      using (DriveService service = GoogleDriveUtil.CreateDriveService(userCredential)) {
      IList<Google.Apis.Drive.v3.Data.Drive> drives = await GoogleDriveUtil.GetDrivesListAsync(service, cancellationToken);
			// Only drive names are returned, in the order the drive list gives them. Two drives
			// with the same name appear twice.
			return drives.Select(x => x.Name).ToArray();
      }
		}

		/// <summary>
		/// Returns true if and only if the passed path is unique (checks for duplicate names)
		/// </summary>
		/// <param name="path">Path <see cref="GoogleDrivePathResolver"/>for details.</param>
		/// <param name="cancellationToken"></param>
		/// <returns>true if and only if the passed path is unique. Aambiguous path returns false</returns>
		/// <exception cref="ArgumentNullException">If service is null</exception>
		/// <exception cref="ArgumentException">If fileName is null; empty or contains invalid characters 
		/// or lasts longer than 255 characters etc. </exception>
		public async Task<bool> IsUnqiueFileOrFolderExists(string path, CancellationToken cancellationToken) {
      return await pathManager.IsUnqiueFileOrFolderExists(service, path, cancellationToken);
    }

		/// <summary>
		/// Returns true if and only if the passed path is unique (checks for duplicate names)
		/// </summary>
		/// <param name="path">Path <see cref="GoogleDrivePathResolver"/>for details.</param>
		/// <param name="cancellationToken"></param>
		/// <returns>true if and only if the passed path is unique. Aambiguous path returns false</returns>
		/// <exception cref="ArgumentNullException">If service is null</exception>
		/// <exception cref="ArgumentException">If fileName is null; empty or contains invalid characters 
		/// or lasts longer than 255 characters etc. </exception>
		public async Task<bool> IsUniqueFolderOrFolderShortcutExists(string path, CancellationToken cancellationToken) {
      // true allows a folder shortcut to count as the folder at the end of the path.
      return await pathManager.IsUniqueFolderExists(service, path, true, cancellationToken);
		}

		/// <summary>
		/// Returns true if and only if the passed path is unique additionally ensures that the last item is a file
		/// </summary>
		/// <param name="path">Path <see cref="GoogleDrivePathResolver"/>for details.</param>
		/// <param name="cancellationToken"></param>
		/// <returns>true if and only if the passed path is unique and the last item is a file</returns>
		/// <exception cref="ArgumentNullException">If service is null</exception>
		/// <exception cref="ArgumentException">If fileName is null; empty or contains invalid characters 
		/// or lasts longer than 255 characters etc. </exception>
		public async Task<bool> IsUniqueFileOrFileShortcutExists(string path, CancellationToken cancellationToken) {
      // true allows a file shortcut to count as the file at the end of the path.
      return await pathManager.IsUniqueFileExists(service, path, true, cancellationToken);
		}

    /// <summary>
    /// Gets the unique folder or folder shortcut by path.
    /// </summary>
    /// <param name="folderPath">The path.</param>
    /// <param name="cancellationToken"></param>
    /// <returns>
    /// if path is unique and resolves to a folder, then the unique folder id is returned.
    /// Otherwise (e.g. path resolves to a file) null is returned.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// </exception>
    public async Task<(File, File)> FindUniqueFolderWithParentFolderAsync(
      string folderPath, 
      bool resolveShortcuts, 
      CancellationToken cancellationToken
    ) {
      // The path is resolved fully before any shortcut is followed.
      GoogleDrivePathInfo pathInfo = await pathManager.GetPathInfo(service, folderPath, cancellationToken);
      return await FindUniqueFolderWithParentFolderAsync(pathInfo, resolveShortcuts, cancellationToken);
    }

		/// <summary>
		/// Gets the unique folder or folder shortcut by path.
		/// </summary>
		/// <param name="pathInfo">The path info.</param>
		/// <param name="resolveShortcuts"></param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>
		/// if path is unique and resolves to a folder, then the unique folder id is returned.
		/// Otherwise (e.g. path resolves to a file) null is returned.
		/// </returns>
		/// <exception cref="ArgumentNullException"></exception>
		public async Task<(File, File)> FindUniqueFolderWithParentFolderAsync(
      [NotNull] GoogleDrivePathInfo pathInfo,
      bool resolveShortcuts,
      CancellationToken cancellationToken
    ) {
			if (pathInfo == null) {
				throw new ArgumentNullException(nameof(pathInfo));
			}
			// Both lookups read the already resolved pathInfo, so no further drive requests are
			// made before the shortcut step.
			File folder = pathInfo.FindUniqueFolderOrFolderShortcut();
			File parentFolder = pathInfo.FindUniqueParentFolder();
			// When the path does not resolve to a unique folder, the parent is still returned when
			// it resolves, with null in the second slot. Callers tell "missing" from "found" by
			// that second item.
			if (folder == null) {
        return (parentFolder, null);
			}
      // Without resolving, a folder shortcut is not a folder, so it ends up here and throws as if
      // the path were a file. With resolveShortcuts the check is skipped and the shortcut is
      // followed below.
      if (!resolveShortcuts && !GoogleDriveExtensions.IsFolder(folder)) {
        throw new Exception($"Google Drive path '{pathInfo.Path}' is a file, but should be a folder");
      }

      // Only the folder is swapped for the shortcut's target. parentFolder stays the folder that
      // holds the shortcut, so the pair may come from different places in the drive.
      if (resolveShortcuts && GoogleDriveExtensions.IsShortcut(folder)) {
				try {
					// The target is fetched by id in one call. If it is itself a shortcut, it is
					// returned as is and not followed again.
					folder = await GoogleDriveUtil.GetFileByIdAsync(service, folder.ShortcutDetails.TargetId, cancellationToken);
				} catch (GoogleApiException ex) when (GoogleDriveUtil.IsNotFoundException(ex)) {
					// This is because the target entry may exist but not accessible by the current user
					// E.g. folder/folder_shortcut (owned by user A) -> folder_2/file_shortuct (owned by user B) -> folder_3/ (owned by user C)
					// In this case user A can't access folder_3
					throw new Exception($@"Failed to follow Google Drive shortcut '{pathInfo.Path}'. 
It usually happens if the target entry either does not exist or is not accessible", new GoogleRequestException(ex, false));
				}
			}
			return (parentFolder, folder);
		}
    
    /// <summary>
    /// Gets the unique folder by path.
    /// </summary>
    /// <param name="folderPath">The path.</param>
    /// <param name="cancellationToken"></param>
    /// <returns>
    ///   <returns>if path is unique and resolves to a folder, then the unique folder id is returned.
    /// Otherwise (e.g. path resolves to a file) null is returned.
    /// </returns>
    ///<exception cref="ArgumentNullException">If path is null or empty</exception>
    ///<exception cref="ArgumentException">If path contains wrong characters or overly long</exception>
    ///<exception cref="DriveOperationException">Drive problems - e.g. failed to connect to drive, operation timeout etc.</exception>
    public async Task<File> FindUniqueFolderAsync(
      string folderPath, 
      bool resolveShortcuts, 
      CancellationToken cancellationToken
    ) {
      (_, File folder) = await FindUniqueFolderWithParentFolderAsync(
        folderPath, 
        resolveShortcuts, 
        cancellationToken);
      return folder;
    }

		/// <summary>
		/// Gets the unique file with parent folder asynchronous.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>if path is unique and resolves to a file, then the unique file id is returned.
		/// Otherwise (e.g. path resolves to a folder) null is returned.</returns>
		///<exception cref="ArgumentNullException">If path is null or empty</exception>
		///<exception cref="ArgumentException">If path contains wrong characters or overly long</exception>
		///<exception cref="DriveOperationException">Drive problems - e.g. failed to connect to drive, operation timeout etc.</exception>
		public async Task<(File, File)> FindUniqueFileOrFileShortcutWithParentFolderAsync(string filePath, CancellationToken cancellationToken) {
      GoogleDrivePathInfo pathInfo = await pathManager.GetPathInfo(service, filePath, cancellationToken);
      // Only a unique match counts. An ambiguous name gives null here, just as a missing one does.
      FoundItem foundItem = pathInfo.FindUniqueFileOrFileShortcut();
      // A found item carries its own parent, which is used instead of resolving the parent again
      // from the path.
      if (foundItem != null) {
        return (foundItem.ParentFolder, foundItem.Item);
      }
      // No unique file at the path; the parent folder is still returned when it is unique, and the
      // item is null.
      return (pathInfo.FindUniqueParentFolder(), null);
    }

    /// <summary>
		/// Gets the unique file by path.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>if path is unique and resolves to a file, then the unique file id is returned.
		/// Otherwise (e.g. path resolves to a folder) null is returned.
		/// </returns>
		///<exception cref="ArgumentNullException">If path is null or empty</exception>
		///<exception cref="ArgumentException">If path contains wrong characters or overly long</exception>
		///<exception cref="DriveOperationException">Drive problems - e.g. failed to connect to drive, operation timeout etc.</exception>
		public async Task<File> FindUniqueFileAsync(
      string filePath, 
      CancellationToken cancellationToken
    ) {
      (string, File)? result = await FindUniqueFileAsync(filePath, false, cancellationToken);
      // Shortcuts are not followed, so a file shortcut at the path is returned as the shortcut
      // entry.
      return result?.Item2;
    }

		/// <summary>
		/// Gets the unique actual file by path.
		/// If the path ends with a file shortcut, the shortcut target is returned.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>if path is unique and resolves to a file, then the unique file id is returned.
		/// Otherwise (e.g. path resolves to a folder) null is returned.
		/// </returns>
		///<exception cref="ArgumentNullException">If path is null or empty</exception>
		///<exception cref="ArgumentException">If path contains wrong characters or overly long</exception>
		///<exception cref="DriveOperationException">Drive problems - e.g. failed to connect to drive, operation timeout etc.</exception>
		public async Task<File> FindUniqueActualFileAsync(
      string filePath, 
      CancellationToken cancellationToken
    ) {
      (string, File)? result = await FindUniqueFileAsync(filePath, true, cancellationToken);
      // Shortcuts are followed, so a file shortcut at the path returns its target file.
      return result?.Item2;
    }

    /// <summary>
		/// Gets the unique file by path.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <param name="resolveShortcuts"></param>
		/// <returns>if path is unique and resolves to a file, then the name of the found entry and the file are returned.
		/// Otherwise (e.g. path resolves to a folder) null is returned.
		/// </returns>
		///<exception cref="ArgumentNullException">If path is null or empty</exception>
		///<exception cref="ArgumentException">If path contains wrong characters or overly long</exception>
		///<exception cref="DriveOperationException">Drive problems - e.g. failed to connect to drive, operation timeout etc.</exception>
		public async Task<(string, File)?> FindUniqueFileAsync(
      string filePath,
      bool resolveShortcuts,
      CancellationToken cancellationToken) {
      (_, File file) = await FindUniqueFileOrFileShortcutWithParentFolderAsync(
        filePath,
        cancellationToken);
      // Null covers a missing path, an ambiguous one and a path ending in a folder.
      if (file == null) {
        return null;
      }
      // The name is taken before any shortcut is followed, so the returned name is always the
      // entry's name at the path, not the target's name. A shortcut "report" pointing at
      // "data.csv" yields ("report", data.csv file).
      string fileName = file.Name;
      // A shortcut is replaced by its target only when resolveShortcuts is true. Otherwise the
      // shortcut entry itself is returned as the file.
      if (resolveShortcuts && GoogleDriveExtensions.IsShortcut(file)) {
        try {
          file = await GoogleDriveUtil.GetFileByIdAsync(service, file.ShortcutDetails.TargetId, cancellationToken);
        } catch (GoogleApiException ex) when (GoogleDriveUtil.IsNotFoundException(ex)) {
          // A not-found reply here can also mean the target exists but the current user cannot
          // read it. It is wrapped so the message names the path that was given, not the
          // shortcut's target id.
          throw new Exception($@"Failed to follow Google Drive shortcut '{filePath}'. 
It usually happens if the target entry either does not exist or is not accessible", new GoogleRequestException(ex, false));
        }
      }
      return (fileName, file);
    }

    // -------------- DELETE ---------------------------------------

    /// <summary>
    /// Deletes the specified file if it exists
    /// </summary>
    /// <param name="filePath">path to the file</param>
    public async Task DeleteFileIfExistsAsync(string filePath, CancellationToken cancellationToken) {
      GoogleDrivePathInfo pathInfo = await pathManager.GetPathInfo(service, filePath, cancellationToken);
      // The same unique-match rule as the lookups applies, so with duplicate names nothing is
      // deleted.
      Google.Apis.Drive.v3.Data.File file = pathInfo
        .FindUniqueFileOrFileShortcut()
        ?.Item;
      // A missing or ambiguous path means nothing is deleted and no error is raised. If the path
      // ends in a shortcut, the shortcut entry is deleted, not its target.
      if (file != null) {
        // The caller's token is not passed on, so once a unique file has been found, cancelling
        // does not stop the delete request.
        await GoogleDriveUtil.DeleteFileAsync(service, file.Id, CancellationToken.None);
      }
    }
    
    private readonly DriveService service;
    /// <summary>
    /// driveRootFolderId is never null
    /// </summary>
    private readonly string driveRootFolderId;
		private readonly GoogleDrivePathResolver pathManager;
	}
}
