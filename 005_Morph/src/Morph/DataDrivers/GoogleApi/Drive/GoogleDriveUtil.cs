/*
 * Static helpers wrap the Google Drive v3 API for the data connector: they build a DriveService
 * from a user credential, resolve the target drive (the root or a shared drive found by name),
 * look up and list files, create, rename, move, trash, delete, copy, upload and download them, and
 * read revisions. Every Drive call takes a DriveService, so callers create one first, usually
 * through CreateDriveService, and then pass it along with the folder id from ResolveDriveIdAsync.
 * The list methods share one route: NewFilesListRequest sets the corpora and all-drives flags,
 * each caller adds Fields, Q and OrderBy, and GetFilesListByRequestAsync pages through the
 * results. Requests that touch a specific file set SupportsAllDrives so that items in shared
 * drives are found as well as those in My Drive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Google;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Services;
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using File = Google.Apis.Drive.v3.Data.File; // the build's implicit System.IO using would make File ambiguous
using Morph.CSContracts.DataConnectors;

using static Morph.CSContracts.Util.StringUtil;
using static Morph.CSContracts.Util.FileUtil;
// ReSharper disable IdentifierTypo
// ReSharper disable StringLiteralTypo

namespace Morph.DataDrivers.GoogleApi.Drive {
    using Drive = global::Google.Apis.Drive.v3.Data.Drive; // inside the namespace, "Drive" would name this namespace itself

    public static partial class GoogleDriveUtil {

        /// <summary>
        /// Builds a service that authorizes every request with the given user credential, using
        /// this class's application name and base URI.
        /// </summary>
        internal static DriveService CreateDriveService(UserCredential ucr) {
            if (ucr == null) throw new ArgumentNullException(nameof(ucr));
            return new DriveService(new BaseClientService.Initializer
                 { HttpClientInitializer = ucr, ApplicationName = _applicationName, BaseUri = DriveBaseUri });
        }
        
        /// <summary>
        /// Convenience overload that reads the shared-drive flag and name from the connector and
        /// passes them to the overload below.
        /// </summary>
        internal static Task<string> ResolveDriveIdAsync(DriveService service,
                GoogleDriveDataConnector connector, CancellationToken ct) {
            if (connector == null) throw new ArgumentNullException(nameof(connector));
            return ResolveDriveIdAsync(service, connector.UseSharedDrive, connector.SharedDriveName, ct);
        }

        /// <summary>
        /// Returns the id of the folder that file operations start from: fileIdRoot when no shared
        /// drive is used, otherwise the id of the shared drive found by name. A shared drive that
        /// cannot be found makes GetDriveByName throw, so this never returns null for the
        /// shared-drive case.
        /// </summary>
        internal static async Task<string> ResolveDriveIdAsync(DriveService service,
            bool useSharedDrive, string sharedDriveName, CancellationToken ct) {
            if (service == null) throw new ArgumentNullException(nameof(service));
            // The name is only required when a shared drive is requested; for the root case it is
            // ignored and may be null.
            if (useSharedDrive && sharedDriveName == null)
                throw new ArgumentNullException(nameof(sharedDriveName));

            var folderId = fileIdRoot;
                if (useSharedDrive)
                    folderId = (await GetDriveByName(service, sharedDriveName, ct)).Id;
                return folderId;
        }

        /// <summary>
        /// Reads the signed-in user from the About resource, which is how a caller learns which
        /// account the credential belongs to.
        /// </summary>
        public static async Task<User> GetAuthenticatedUserInfoAsync(DriveService service, CancellationToken cancellationToken) {
            if (service == null) throw new ArgumentNullException(nameof(service));

            var aboutReq = service.About.Get();
            // The About endpoint needs an explicit field mask; asking only for "user" keeps the
            // response down to that object.
            aboutReq.Fields = "user";
            var response = await aboutReq.ExecuteAsync(cancellationToken);

            return response.User;
        }

        /// <summary>
        /// Returns the extension including its leading dot by scanning backwards from the end of
        /// the path. For example, "dir/a.txt" returns ".txt", "a." returns an empty string,
        /// "dir.x/file" returns an empty string because '/' is met before any dot, "file" returns
        /// an empty string and null returns null.
        /// </summary>
        public static string GetFileExtension(string path) {
            if (path == null) {
                return null;
            }
            var length = path.Length;
            for (var i = length - 1; i >= 0; --i) {
                var current = path[i];
                switch (current) {
                    case '.':
                        // A trailing dot means there are no extension characters, so the empty
                        // string is returned in place of just ".".
                        return i != length - 1 ? path.Substring(i, length - i) : string.Empty;

                    case '/':
                    case '\\':
                    case ':':
                        // Fail-fast, a separator was found before a '.'
                        return string.Empty;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Both the HTTP status and the error code in the body must say 404. The exception must not
        /// be null, because its members are read without a check.
        /// </summary>
        public static bool IsNotFoundException(GoogleApiException ex) =>
            ( ex.HttpStatusCode == HttpStatusCode.NotFound ) && ( ex.Error.Code == 404 );

        /// <summary>
        /// Lists the shared drives that are not hidden in a single request of at most 100 entries.
        /// </summary>
        public static async Task<IList<Drive>> GetDrivesListAsync(DriveService service, 
            CancellationToken cancellationToken) {

            var drvsRequest = service.Drives.List();
            drvsRequest.PageSize = 100;
            drvsRequest.Q = "hidden=false";
            var drvsResponse = await drvsRequest.ExecuteAsync(cancellationToken);
            // A next-page token means more than 100 drives exist; rather than return a partial
            // list, the method fails.
            if( !string.IsNullOrEmpty(drvsResponse.NextPageToken)) {
                throw new Exception("Something went wrong. Got more than 100 drives when requesting drive list.");
            }
            return drvsResponse.Drives;
        }

        /// <summary>
        /// Looks a shared drive up by exact name. It returns null when none matches, the drive when
        /// exactly one matches, and throws when the name is ambiguous.
        /// </summary>
        public static async Task<Drive> FindDriveByName(DriveService service, string driveName, 
                CancellationToken cancellationToken) {
            EnsureNonEmptyStringArgument(driveName, "driveName");

            var drvsRequest = service.Drives.List();
            // The name is placed inside double quotes in the Drive query as given, without
            // escaping.
            drvsRequest.Q = "name=\"" + driveName + "\""; 
            var drvsResponse = await drvsRequest.ExecuteAsync(cancellationToken);
            var drives = drvsResponse.Drives;
            if( drives.Count > 1 ) {
                throw new Exception("Found more than one shared drive with name \"" + driveName + 
                    "\"."); }
            return drives.Count == 0 ? null : drives[0];
        }

        /// <summary>
        /// Same lookup as FindDriveByName, but a missing drive becomes an exception, so callers can
        /// use the result without a null check.
        /// </summary>
        public static async Task<Drive> GetDriveByName(DriveService service, string driveName, 
            CancellationToken cancellationToken) {

            var drive = await FindDriveByName(service, driveName, cancellationToken);
            if( drive == null )
                throw new Exception("Shared drive \"" + driveName + "\" is unavailable.");
            return drive;
        }

        /// <summary>
        /// Default fetch that includes shortcutDetails, so that ResolveShortcutAsync can follow a
        /// shortcut returned by this call.
        /// </summary>
        public static Task<File> GetFileByIdAsync(DriveService service, string fileId, 
                CancellationToken cancellationToken) => 
            GetFileByIdAsync(service, fileId, "id,trashed,mimeType,name,parents,shortcutDetails", 
                    cancellationToken);

        /// <summary>
        /// Same as the default fetch but without shortcutDetails, for callers that do not need to
        /// follow shortcuts.
        /// </summary>
        public static Task<File> GetFileByIdWithMainFieldsAsync(DriveService service, string fileId, 
                CancellationToken cancellationToken) => 
            GetFileByIdAsync(service, fileId, "id,trashed,mimeType,name,parents", cancellationToken);

        /// <summary>
        /// Fetches one file's metadata limited to the given field mask and rejects trashed files.
        /// The trash check only has effect when the mask includes "trashed"; otherwise Trashed is
        /// null and the file is returned.
        /// </summary>
        public static async Task<File> GetFileByIdAsync(DriveService service, string fileId, string fields, 
                CancellationToken cancellationToken) {
            if (service == null) throw new ArgumentNullException(nameof(service));
            EnsureNonEmptyStringArgument(fileId, "fileId");
            EnsureNonEmptyStringArgument(fields, "fields");
            // The token is checked before the request is built so that an already cancelled
            // operation sends nothing.
            cancellationToken.ThrowIfCancellationRequested();

            var getReq = service.Files.Get(fileId);
            getReq.SupportsAllDrives = true;
            getReq.Fields = fields;

            var file = await getReq.ExecuteAsync(cancellationToken);

            // Trashed is a nullable bool; comparing it with true treats null (field not requested)
            // the same as false.
            if (true == file.Trashed)
                throw new Exception("The file is in trash.");
            return file;
        }

        /// <summary>
        /// Follows a shortcut a single level: the target is fetched with the default fields, and a
        /// target that is itself a shortcut is returned unchanged. A trashed target throws through
        /// GetFileByIdAsync.
        /// </summary>
        public static async Task<File> ResolveShortcutAsync(DriveService service, File file,
                CancellationToken cancellationToken) => 
            file.IsShortcut() ? await GetFileByIdAsync(service, file.ShortcutDetails.TargetId, 
                         cancellationToken) : file;

        /// <summary>
        /// Streams the file's content into the caller's stream and returns the number of bytes
        /// written. The stream stays open and its position is not reset.
        /// </summary>
        public static async Task<long> DownloadFileAsync(DriveService service, string fileId, Stream destinationStream,
            CancellationToken cancellationToken) {
            if (service == null) throw new ArgumentNullException(nameof(service));
            EnsureNonEmptyStringArgument(fileId, "fileId");
            if (destinationStream == null) throw new ArgumentNullException(nameof(destinationStream));

            cancellationToken.ThrowIfCancellationRequested();
            var getRequest = service.Files.Get(fileId);
            getRequest.SupportsAllDrives = true;

            var downloadProgress = await getRequest.DownloadAsync(destinationStream);
            // Any status other than Completed counts as failure; the library's own exception is
            // rethrown when present so the caller sees the real cause.
            if (downloadProgress.Status != Google.Apis.Download.DownloadStatus.Completed)
                throw downloadProgress.Exception ?? new Exception("Something went wrong while downloading the file.");
            return downloadProgress.BytesDownloaded;
        }

        /// <summary>
        /// Shared setup for every file listing. It searches the configured corpora, includes
        /// shared-drive items and asks for pages of up to 100 entries.
        /// </summary>
        private static FilesResource.ListRequest NewFilesListRequest(DriveService service) {
            var listReq = service.Files.List();
            listReq.Corpora = _corpora;
            listReq.IncludeItemsFromAllDrives = true;
            listReq.SupportsAllDrives = true;
            listReq.PageSize = 100;
            return listReq;
        }

        /// <summary>
        /// Gathers every page into one list by copying each response's next-page token back onto
        /// the same request until none is returned. This mutates the request, so a request object
        /// serves one listing only. A token reaches this loop only when the request's Fields
        /// includes nextPageToken.
        /// </summary>
        private static async Task<IList<File>> GetFilesListByRequestAsync(FilesResource.ListRequest request,
                CancellationToken ct) {

            var files = new List<File>();
            do {
                ct.ThrowIfCancellationRequested();
                var response = await request.ExecuteAsync(ct);
                files.AddRange(response.Files);
                request.PageToken = response.NextPageToken;
            } while (!string.IsNullOrEmpty(request.PageToken));
            return files;
        }

        /// <summary>
        /// Lists a folder's children with default fields that include shortcutDetails, so that
        /// shortcuts among them can be resolved afterwards.
        /// </summary>
        public static Task<IList<File>> GetFilesListAsync(DriveService service, string parentFolderId, 
            CancellationToken cancellationToken) {
            var defaultFields = new string[] { "id", "trashed", "name", "mimeType", "modifiedTime", "shortcutDetails" };
            return GetFilesListAsync(service, parentFolderId, defaultFields, cancellationToken);
        }

        /// <summary>
        /// Lists the direct children of one folder, ordered by name. For fields ["id","name"] the
        /// mask becomes "nextPageToken, files(id,name)", which keeps the page token in the response
        /// so paging can continue.
        /// </summary>
        public static async Task<IList<File>> GetFilesListAsync(DriveService service, string parentFolderId,
            IList<string> fileResponseFields, CancellationToken cancellationToken) {
            
            if (service == null) throw new ArgumentNullException(nameof(service));
            if (parentFolderId == null) throw new ArgumentNullException(nameof(parentFolderId));
            if (fileResponseFields == null) throw new ArgumentNullException(nameof(fileResponseFields));
            if (fileResponseFields.Count == 0)
                throw new ArgumentException("Argument cannot be empty.", nameof(fileResponseFields));
            cancellationToken.ThrowIfCancellationRequested();

            var filesListReq = NewFilesListRequest(service);
            filesListReq.Fields = "nextPageToken, files(" + string.Join(",", fileResponseFields) + ")";

            // The folder id is inserted into the query without escaping.
            filesListReq.Q = "'" + parentFolderId + "' in parents";
            filesListReq.OrderBy = "name";

            return await GetFilesListByRequestAsync(filesListReq, cancellationToken);
        }

        public static Task<IList<File>> GetFilesListByMimeTypeAsync(DriveService service, string parentFolderId,
                string mimeType, CancellationToken cancellationToken) {
            var defaultFields = new string[] { "id", "trashed", "name", "mimeType", "modifiedTime" };
            return GetFilesListByMimeTypeAsync(service, parentFolderId, mimeType, defaultFields, cancellationToken);
        }

        /// <summary>
        /// Same listing as GetFilesListAsync, narrowed to one exact MIME type.
        /// </summary>
        public static async Task<IList<File>> GetFilesListByMimeTypeAsync(DriveService service, string parentFolderId,
                string mimeType, IList<string> fileResponseFields, CancellationToken cancellationToken) {
            
            if (service == null) throw new ArgumentNullException(nameof(service));
            if (parentFolderId == null) throw new ArgumentNullException(nameof(parentFolderId));
            if (fileResponseFields == null) throw new ArgumentNullException(nameof(fileResponseFields));
            if (fileResponseFields.Count == 0)
                throw new ArgumentException("Argument cannot be empty.", nameof(fileResponseFields));
            EnsureNonEmptyStringArgument(mimeType, "mimeType");
            cancellationToken.ThrowIfCancellationRequested();

            var filesListReq = NewFilesListRequest(service);
            filesListReq.Fields = "nextPageToken, files(" + string.Join(",", fileResponseFields) + ")";

            filesListReq.Q = "'" + parentFolderId + "' in parents and mimeType='" + mimeType + "'";
            filesListReq.OrderBy = "name";

            return await GetFilesListByRequestAsync(filesListReq, cancellationToken);
        }

        public static Task<IList<File>> GetFilesListByMimeTypesAsync(DriveService service, 
                string parentFolderId, string[] mimeTypes, CancellationToken cancellationToken) {
            var defaultFields = new string[] { "id", "trashed", "name", "mimeType", "modifiedTime" };
            return GetFilesListByMimeTypesAsync(service, 
                parentFolderId, mimeTypes, defaultFields, cancellationToken);
        }

        /// <summary>
        /// Same listing narrowed to any of several MIME types. For ["a/b","c/d"] the query becomes
        /// "'P' in parents and (mimeType='a/b' or mimeType='c/d')"; the parentheses keep the "or"
        /// from binding to the parents clause.
        /// </summary>
        public static async Task<IList<File>> GetFilesListByMimeTypesAsync(DriveService service, 
                string parentFolderId, string[] mimeTypes, IList<string> fileResponseFields, 
                CancellationToken cancellationToken) {

            if (service == null) throw new ArgumentNullException(nameof(service));
            if (parentFolderId == null) throw new ArgumentNullException(nameof(parentFolderId));
            if (mimeTypes == null) throw new ArgumentNullException(nameof(mimeTypes));
            if (fileResponseFields == null) throw new ArgumentNullException(nameof(fileResponseFields));
            if (fileResponseFields.Count == 0)
                throw new ArgumentException("Argument cannot be empty.", nameof(fileResponseFields));
            cancellationToken.ThrowIfCancellationRequested();

            var filesListReq = NewFilesListRequest(service);
            filesListReq.Fields = "nextPageToken, files(" + string.Join(",", fileResponseFields) + ")";

            var mimeTypesQueryPart = string.Join(" or ", 
                Array.ConvertAll(mimeTypes, (mimeType) => "mimeType='" + mimeType + "'"));
            filesListReq.Q = "'" + parentFolderId + "' in parents and (" + mimeTypesQueryPart + ")";
            filesListReq.OrderBy = "name";

            return await GetFilesListByRequestAsync(filesListReq, cancellationToken);
        }

        /// <summary>
        /// Searches the whole configured corpora, not one folder, for items of a single MIME type,
        /// ordered by name.
        /// </summary>
        public static async Task<IList<File>> GetAllFilesByMimeTypeAsync(DriveService service,
                string mimeType, CancellationToken cancellationToken) {

            if (service == null) throw new ArgumentNullException(nameof(service));
            EnsureNonEmptyStringArgument(mimeType, "mimeType");
            cancellationToken.ThrowIfCancellationRequested();

            var fileList = NewFilesListRequest(service);
            fileList.Fields = "nextPageToken, files(id,trashed,name,mimeType,modifiedTime)";
            fileList.Q = "mimeType='" + mimeType + "'";
            fileList.OrderBy = "name";

            return await GetFilesListByRequestAsync(fileList, cancellationToken);
        }

        /// <summary>
        /// Overload that searches for the names in every folder of the configured corpora.
        /// </summary>
        public static Task<IList<File>> GetFilesByNamesAsync(DriveService service,
            string[] fileNames, CancellationToken cancellationToken) =>
            GetFilesByNamesAsync(service, null, fileNames, cancellationToken);

        /// <summary>
        /// Finds files that are not trashed and whose name equals any of the given names,
        /// optionally limited to one parent folder. For names ["a","O'b"] and parent P the query is
        /// "(name='a' or name='O\'b') and trashed=false and 'P' in parents".
        /// </summary>
        public static async Task<IList<File>> GetFilesByNamesAsync(DriveService service, string parentFolderId,
            string[] fileNames, CancellationToken cancellationToken) {

            if (service == null) throw new ArgumentNullException(nameof(service));
            if (fileNames == null) throw new ArgumentNullException(nameof(fileNames));
            cancellationToken.ThrowIfCancellationRequested();

            // Names ending in the slash string are refused, since such a name reads as a folder
            // path rather than a single file name.
            var withSlash = Array.Find(fileNames, a => a.EndsWith(SlashString));
            if( withSlash != null ) throw new Exception("Path parameter contains slash \"" + withSlash + "\".");

            var withSlashes = Array.Find(fileNames, a => a.StartsWith(SlashString) && a.EndsWith(SlashString));
            if (withSlashes != null) throw new Exception("Path parameter contains slashes \"" + withSlashes + "\".");

            var listUrlComponents = new List<string>();
            listUrlComponents.Add("(" +
                    string.Join(" or ", fileNames.Select(name => "name='" + EscapeQueryValue(name) + "'")) + ")");
            listUrlComponents.Add("trashed=false");

            // Without a parent the clause is left out, so matching names anywhere in the corpora
            // are returned.
            if (parentFolderId != null)
                listUrlComponents.Add("'" + parentFolderId + "' in parents");

            var fileList = NewFilesListRequest(service);
            fileList.Fields = "files(id,trashed,name,mimeType,modifiedTime)";
            fileList.Q = string.Join(" and ", listUrlComponents);

            return await GetFilesListByRequestAsync(fileList, cancellationToken);
        }

        /// <summary>
        /// Creates a folder under the given parent and returns only its new id. Drive allows
        /// duplicate names, so calling it twice creates two folders.
        /// </summary>
        public static async Task<string> CreateFolderAsync(DriveService service, string parentFolderId,
            string folderName, CancellationToken cancellationToken) {
            if (service == null) throw new ArgumentNullException(nameof(service));
            EnsureNonEmptyStringArgument(parentFolderId, nameof(parentFolderId));
            if (folderName == null) throw new ArgumentNullException(nameof(folderName));
            cancellationToken.ThrowIfCancellationRequested();

            var newFolder = new File {
                Name = folderName,
                MimeType = folderMimeType,
                Parents = new[] { parentFolderId }
            };

            var createRequest = service.Files.Create(newFolder);
            createRequest.SupportsAllDrives = true;
            createRequest.Fields = "id";

            var file = await createRequest.ExecuteAsync(cancellationToken);
            return file.Id;
        }

        /// <summary>
        /// Creates a metadata-only file with no content. The MIME type decides what kind of item
        /// Drive makes.
        /// </summary>
        public static async Task<string> CreateEmptyFileAsync(DriveService service, string parentFolderId,
                string fileName, string fileMimeType, CancellationToken cancellationToken) {
            if (service == null) throw new ArgumentNullException(nameof(service));
            EnsureNonEmptyStringArgument(parentFolderId, nameof(parentFolderId));
            if (fileName == null) throw new ArgumentNullException(nameof(fileName));
            EnsureNonEmptyStringArgument(fileMimeType, nameof(fileMimeType));
            cancellationToken.ThrowIfCancellationRequested();

            var newFile = new File {
                Name = fileName,
                MimeType = fileMimeType,
                Parents = new[] { parentFolderId }
            };

            var createRequest = service.Files.Create(newFile);
            createRequest.SupportsAllDrives = true;
            createRequest.Fields = "id";

            var file = await createRequest.ExecuteAsync(cancellationToken);
            return file.Id;
        }

        /// <summary>
        /// Uploads the stream as a new file's content with the given content type and returns the
        /// new id. The stream is read from its current position.
        /// </summary>
        public static async Task<string> CreateFileAsync(DriveService service, string parentFolderId,
                string fileName, string contentType, Stream stream, CancellationToken cancellationToken) {
            if (service == null) throw new ArgumentNullException(nameof(service));
            EnsureNonEmptyStringArgument(parentFolderId, nameof(parentFolderId));
            if (fileName == null) throw new ArgumentNullException(nameof(fileName));
            EnsureNonEmptyStringArgument(contentType, nameof(contentType));
            if (stream == null) throw new ArgumentNullException(nameof(stream));

            var fileMetadata = new File() {
                Name = fileName,
                Parents = new[] { parentFolderId }
            };

            var createRequest = service.Files.Create(fileMetadata, stream, contentType);
            createRequest.SupportsAllDrives = true;
            createRequest.Fields = "id";

            var uploadProgress = await createRequest.UploadAsync(cancellationToken);
            // Only Failed is treated as an error here; the id is then read from the response body,
            // which the upload fills in with the "id" field.
            if (uploadProgress.Status == Google.Apis.Upload.UploadStatus.Failed)
                throw uploadProgress.Exception;
            return createRequest.ResponseBody.Id;
        }

        /// <summary>
        /// Creates a shortcut in the parent folder pointing at the target id, using the shortcut
        /// MIME type and ShortcutDetails.TargetId.
        /// </summary>
        public static async Task<string> CreateShortcutAsync(DriveService service, string parentFolderId,
                string shortcutName, string targetFileId, CancellationToken cancellationToken) {
            if (service == null) throw new ArgumentNullException(nameof(service));
            EnsureNonEmptyStringArgument(parentFolderId, nameof(parentFolderId));
            if (shortcutName == null) throw new ArgumentNullException(nameof(shortcutName));
            EnsureNonEmptyStringArgument(targetFileId, nameof(targetFileId));
            cancellationToken.ThrowIfCancellationRequested();

            var newFile = new File {
                Name = shortcutName,
                MimeType = shortcutMimeType,
                Parents = new[] { parentFolderId },
                ShortcutDetails = new File.ShortcutDetailsData {
                    TargetId = targetFileId
                }
            };
            
            var createRequest = service.Files.Create(newFile);
            createRequest.SupportsAllDrives = true;
            createRequest.Fields = "id";

            var file = await createRequest.ExecuteAsync(cancellationToken);
            return file.Id;
        }

        /// <summary>
        /// Sends an update whose body has only Name set, so Drive changes the name and leaves other
        /// metadata as it is.
        /// </summary>
        public static async Task RenameFileAsync(DriveService service, string fileId, string newFileName,
          CancellationToken cancellationToken) {
            if (service == null) throw new ArgumentNullException(nameof(service));
            EnsureNonEmptyStringArgument(fileId, nameof(fileId));
            if (newFileName == null) throw new ArgumentNullException(nameof(newFileName));

            var renamedFile = new File { Name = newFileName };

            var updateRequest = service.Files.Update(renamedFile, fileId);
            updateRequest.SupportsAllDrives = true;
            await updateRequest.ExecuteAsync(cancellationToken);
        }

        /// <summary>
        /// Moves a file and sets its name in one update. When source and destination are the same
        /// folder, only the name changes.
        /// </summary>
        public static async Task MoveFileAsync(DriveService service, string fileId, string newFileName,
          string sourceFolderId, string destinationFolderId, CancellationToken cancellationToken)
        {
            if (service == null) throw new ArgumentNullException(nameof(service));
            EnsureNonEmptyStringArgument(fileId, nameof(fileId));
            if (newFileName == null) throw new ArgumentNullException(nameof(newFileName));
            EnsureNonEmptyStringArgument(sourceFolderId, nameof(sourceFolderId));
            EnsureNonEmptyStringArgument(destinationFolderId, nameof(destinationFolderId));

            if (sourceFolderId == destinationFolderId) {
                await GoogleDriveUtil.RenameFileAsync(service, fileId, newFileName, cancellationToken);
                return;
            }

            var updatedFile = new File { Name = newFileName }; 

            var updateRequest = service.Files.Update(updatedFile, fileId);
            updateRequest.SupportsAllDrives = true;
            // Adding the destination and removing the source in the same request keeps the file
            // from ever having zero or two parents between calls. Other parents, if any, are kept.
            updateRequest.AddParents = destinationFolderId;
            updateRequest.RemoveParents = sourceFolderId;
            await updateRequest.ExecuteAsync(cancellationToken);
        }

        /// <summary>
        /// Moves the file to trash by setting Trashed, which can be undone, unlike DeleteFileAsync.
        /// </summary>
        public static async Task MarkFileTrashedAsync(DriveService service, string fileId,
                CancellationToken cancellationToken) {
            if (service == null) throw new ArgumentNullException(nameof(service));
            EnsureNonEmptyStringArgument(fileId, nameof(fileId));

            var updatingFile = new File { Trashed = true };
            var updateRequest = service.Files.Update(updatingFile, fileId);
            updateRequest.SupportsAllDrives = true;

            await updateRequest.ExecuteAsync(cancellationToken);
        }

        /// <summary>
        /// Deletes the file permanently and skips the trash.
        /// </summary>
        public static async Task DeleteFileAsync(DriveService service, string fileId, 
                CancellationToken cancellationToken) {
            if (service == null) throw new ArgumentNullException(nameof(service));
            EnsureNonEmptyStringArgument(fileId, nameof(fileId));
            cancellationToken.ThrowIfCancellationRequested();

            var delRequest = service.Files.Delete(fileId);
            delRequest.SupportsAllDrives = true;
            await delRequest.ExecuteAsync(cancellationToken);
        }

        /// <summary>
        /// Delete that treats a 404 from Drive as success, so repeated or racing deletes do not
        /// fail. Every other error still propagates.
        /// </summary>
        public static async Task DeleteFileIfExistsAsync(DriveService service, string fileId, 
                CancellationToken cancellationToken) {
            try {
                await GoogleDriveUtil.DeleteFileAsync(service, fileId, cancellationToken);
            }
            catch (GoogleApiException ex) when(ex.HttpStatusCode == HttpStatusCode.NotFound) {
                // Ignore this exception.
            }
        }

        /// <summary>
        /// Copies the file into the destination folder under the same name and discards the new
        /// copy's metadata. Neither argument is null-checked.
        /// </summary>
        public static async Task CopyFileAsync(DriveService service, File sourceFile, 
                File destinationFolder, CancellationToken cancellationToken){
            var destFile = new File { Name = sourceFile.Name, Parents = new[] { destinationFolder.Id } };
            await service.Files.Copy(destFile, sourceFile.Id).ExecuteAsync(cancellationToken);
        }

        /// <summary>
        /// Collects every revision page in the same way as GetFilesListByRequestAsync, by copying
        /// the next-page token back onto the request.
        /// </summary>
        private static async Task<IList<Revision>> GetRevisionListByRequestAsync(
                RevisionsResource.ListRequest request, CancellationToken ct) {

            var revisions = new List<Revision>();
            do {
                ct.ThrowIfCancellationRequested();
                var response = await request.ExecuteAsync(ct);
                revisions.AddRange(response.Revisions);
                request.PageToken = response.NextPageToken;
            } while (!string.IsNullOrEmpty(request.PageToken));
            return revisions;
        }

        /// <summary>
        /// Lists the revisions of a file through the paging helper.
        /// </summary>
        public static async Task<IList<Revision>> GetRevisionList(DriveService service, string fileId,
                CancellationToken cancellationToken) {
            if (service == null) throw new ArgumentNullException(nameof(service));
            EnsureNonEmptyStringArgument(fileId, nameof(fileId));
            cancellationToken.ThrowIfCancellationRequested();

            var request = service.Revisions.List(fileId);
            request.Fields = "id";

            return await GetRevisionListByRequestAsync(request, cancellationToken);
        }

        /// <summary>
        /// Fetches the file's current revision through the "head" alias, with every field returned
        /// because of "*".
        /// </summary>
        public static async Task<Revision> GetFileHeadRevision(DriveService service, string fileId,
                CancellationToken cancellationToken) {
            if (service == null) throw new ArgumentNullException(nameof(service));
            EnsureNonEmptyStringArgument(fileId, nameof(fileId));
            cancellationToken.ThrowIfCancellationRequested();

            var request = service.Revisions.Get(fileId, "head");
            request.Fields = "*";

            return await request.ExecuteAsync(cancellationToken);
        }

        /// <summary>
        /// Escapes a value for a single-quoted Drive query string. Backslashes are doubled before
        /// quotes are escaped; in the other order, the backslash added before each quote would
        /// itself be doubled. For example, a'b\c becomes a\'b\\c.
        /// </summary>
        internal static string EscapeQueryValue(string a) {
            return a.Replace(@"\", @"\\").Replace(@"'", @"\'");
        }
    }
}
