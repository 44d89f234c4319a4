/*CSharpCodeSplitter*/
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Drive.v3.Data;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Google.Apis.Drive.v3;
using File = Google.Apis.Drive.v3.Data.File;
/*FOREND*/
namespace Morph.DataDrivers.GoogleApi.Drive {
    /// <summary>
    /// Extension helpers that classify Drive items by MimeType, with shortcuts to folders counting
    /// as folders, and resolve a shortcut to the id of the item it points to.
    /// </summary>
    public static class GoogleDriveExtensions {
        /// <summary>
        /// Unlike the other helpers, this one throws InvalidOperationException instead of returning
        /// false when the file or its MimeType is null.
        /// </summary>
        internal static bool IsShortcut(this File a) {
            if (a == null)
                throw new InvalidOperationException("IsFolder: file is null");

            if (a.MimeType == null)
                throw new InvalidOperationException("IsFolder: MimeType property is not initialized");

            return a.MimeType == "application/vnd.google-apps.shortcut";
        }

        /// <summary>
        /// Matches only real folders, so a shortcut whose target is a folder returns false here.
        /// </summary>
        internal static bool IsFolder(this File a) {
            return a.MimeType == "application/vnd.google-apps.folder";
        }

        /// <summary>
        /// ShortcutDetails is read only when the item is a shortcut, so it must be populated for
        /// shortcuts or this throws.
        /// </summary>
        internal static bool IsFolderOrFolderShortcut(this File a) {
            if (a.MimeType == "application/vnd.google-apps.folder")
                return true;
            else if (a.MimeType == "application/vnd.google-apps.shortcut" && a.ShortcutDetails.TargetMimeType == "application/vnd.google-apps.folder")
                return true;
            else
                return false;
        }

        /// <summary>
        /// Exact negation of IsFolderOrFolderShortcut, so a shortcut to a file counts as a
        /// non-folder.
        /// </summary>
        internal static bool IsNonFolder(this File a) {
            if (a.MimeType == "application/vnd.google-apps.folder")
                return false;
            else if (a.MimeType == "application/vnd.google-apps.shortcut" && a.ShortcutDetails.TargetMimeType == "application/vnd.google-apps.folder")
                return false;
            else
                return true;
        }

        /// <summary>
        /// Gives the id to browse into: the item's own id, or the target's id for a shortcut. The
        /// target's children live under the target id, not under the shortcut's id.
        /// </summary>
        internal static string GetTargetId(this File fsc) {
            if (fsc.MimeType != "application/vnd.google-apps.shortcut")
                return fsc.Id;
            else
                return fsc.ShortcutDetails.TargetId;
        }

        /// <summary>
        /// A null Parents list returns false before parent is touched. When parent is a shortcut,
        /// the check uses its target id, matching what GetTargetId returns.
        /// </summary>
        internal static bool HasParent(this File fsc, File parent) {
            if (fsc.Parents == null)
                return false; // fsc is Drive itself
            else if (parent.MimeType != "application/vnd.google-apps.shortcut")
                return fsc.Parents.Contains(parent.Id);
            else
                return fsc.Parents.Contains(parent.ShortcutDetails.TargetId);
        }
    }

    public class GoogleDriveFileBrowser : FileBrowserBase {
        private DriveService driveService;
        private Google.Apis.Drive.v3.Data.Drive drive;
        /// <summary>
        /// Forwarded unchanged to both listing calls in BrowseOverride, whether or not an
        /// allowed-type filter is set.
        /// </summary>
        private string[] autoListedMimeTypes = new string[] { "application/vnd.google-apps.folder", "application/vnd.google-apps.document", "application/vnd.google-apps.spreadsheet", "application/vnd.google-apps.drawing", "application/vnd.google-apps.presentation", "application/vnd.google-apps.shortcut", "application/vnd.google-apps.fusiontable" };
        private bool showShortcuts;
        private string[] allowedMimeTypes;

        /// <summary>
        /// Private, so instances come from Create, which resolves credentials and the shared drive
        /// first. The browser keeps the DriveService it is given.
        /// </summary>
        private GoogleDriveFileBrowser(DriveService driveServiceConnector, Google.Apis.Drive.v3.Data.Drive drive, bool allowFiles = true, bool showShortcuts = false, string[] allowedMimeTypes = null)
            : base(allowFiles) {

            if (driveServiceConnector == null)
                throw new ArgumentNullException("driveServiceConnector");

            this.driveService = driveServiceConnector;
            this.drive = drive;
            this.showShortcuts = showShortcuts;
            this.allowedMimeTypes = allowedMimeTypes;

            PathSeparator = "/";
            PathSeparatorInNames = true;
        }

        public static async Task<GoogleDriveFileBrowser> Create(
            GoogleDriveDataConnector connector,
            string sharedDriveName,
            bool allowFiles,
            bool allowShortcuts,
            string[] allowedMimeTypes,
            CancellationToken token) {

            if (connector is null)
                throw new ArgumentNullException(nameof(connector));

            var credential = await connector.ResolveCredentialsAsync(token);
            var driveService = GoogleDriveUtil.CreateDriveService(credential);

            // A null name falls back to the connector's default partition, but an empty string
            // leaves sharedDrive null, which GetRootFolder turns into "My drive".
            if (sharedDriveName is null)
                sharedDriveName = connector.DefaultPartition;

            Google.Apis.Drive.v3.Data.Drive sharedDrive;
            try {
                sharedDrive =
                    sharedDriveName != string.Empty
                        ? await GoogleDriveUtil.GetDriveByName(driveService, sharedDriveName, token)
                        : null;
            } catch {
                // The service was created above and is not yet owned by a browser, so it is
                // disposed here before the lookup failure is rethrown.
                driveService.Dispose();
                throw;
            }

            return new GoogleDriveFileBrowser(driveService, sharedDrive, allowFiles, allowShortcuts, allowedMimeTypes);
        }

        public static Task<GoogleDriveFileBrowser> CreateForGoogleSheetsActions(GoogleDriveDataConnector connector, string sharedDriveName, CancellationToken token) {
            // Lists folders and spreadsheets only, and shows shortcuts to them.
            return Create(connector, sharedDriveName, true, true, new string[] { "application/vnd.google-apps.folder", "application/vnd.google-apps.spreadsheet" }, token);
        }

        public static Task<GoogleDriveFileBrowser> CreateForGoogleDriveActions(GoogleDriveDataConnector connector, string sharedDriveName, bool allowFiles, CancellationToken token) {
            // A null allowed-type list means no MIME filter. In that case showShortcuts is
            // ignored, because BrowseOverride only appends the shortcut type to an existing list.
            return Create(connector, sharedDriveName, allowFiles, false, null, token);
        }

        // Note that it returns virtual folder. To expand it just show the Browse dialog (or call the BrowseOverride directly).
        public override Folder GetRootFolder() {
            // The Tag holds the parent id used by BrowseOverride: "root" for the user's own drive,
            // otherwise the shared drive's id.
            if (drive == null)
                return new Folder(this) { Tag = "root", DisplayName = "My drive", Name = String.Empty };
            else
                return new Folder(this) { Tag = drive.Id, DisplayName = drive.Name, Name = String.Empty };
        }

        public override async Task BrowseOverride(Folder parentFolder, CancellationToken cancellationToken) {
            IList<Google.Apis.Drive.v3.Data.File> files;
            // For the Sheets browser this gives [folder, spreadsheet, shortcut], so shortcuts come
            // back from the query and are filtered further down.
            string[] mimeTypes = allowedMimeTypes != null && showShortcuts
                ? allowedMimeTypes.Append("application/vnd.google-apps.shortcut").ToArray()
                : allowedMimeTypes;
            if (allowedMimeTypes != null) {
                files = await GoogleDriveUtil.GetFilesListByMimeTypesAsync(driveService, parentFolder.Tag as string, mimeTypes, autoListedMimeTypes, cancellationToken);
            } else
                files = await GoogleDriveUtil.GetFilesListAsync(driveService, parentFolder.Tag as string, autoListedMimeTypes, cancellationToken);

            // Each listed item goes into either Folders or Files, or is dropped.
            for (int n = 0; n < files.Count; n++) {
                var file = files[n];
                if (file.IsFolderOrFolderShortcut()) {
                    // Tag gets the target id, so expanding a folder shortcut lists the real
                    // folder's contents. A missing modified time becomes the default
                    // DateTimeOffset converted to local time.
                    Folder folder = new Folder(this) {
                        Tag = file.GetTargetId(),
                        Name = file.Name,
                        DisplayName = file.Name,
                        DateModified = (file.ModifiedTimeDateTimeOffset ?? new DateTimeOffset()).LocalDateTime
                    };
                    parentFolder.Folders.Add(folder);
                } else { //File and shortcut files
                    // Files are kept only if the base allows files and the name's extension passes
                    // IsFileAllowed. A shortcut is also kept only if its target's MimeType is in
                    // the allowed list when a list exists. For example, with the Sheets list, a
                    // shortcut to a document is skipped.
                    if (AllowFiles && IsFileAllowed(GoogleDriveUtil.GetFileExtension(file.Name)))
                        if (file.MimeType != "application/vnd.google-apps.shortcut" || allowedMimeTypes == null || Array.IndexOf(allowedMimeTypes, file.ShortcutDetails.TargetMimeType) >= 0) {
                            // No Tag is set on files, so only the name, size and date reach the
                            // caller.
                            Morph.CSContracts.FileBrowser.File fi = new Morph.CSContracts.FileBrowser.File(this) {
                                Name = file.Name,
                                DisplayName = file.Name,
                                Size = file.Size,
                                DateModified = (file.ModifiedTimeDateTimeOffset ?? new DateTimeOffset()).LocalDateTime
                            };

                            parentFolder.Files.Add(fi);
                        }
                }
            }
        }
    }
}
