namespace Morph.CSContracts.Capabilities;

/// <summary>
/// Well-known instances are exposed as the static fields below. Each Description is localized once,
/// when the type is first initialized, so a later culture change does not update it. UploadFile and
/// UploadFileViaStream share one description key, as do DownloadFile and DownloadFilesViaStream.
/// The text alone therefore cannot tell the in-memory and stream variants apart; CapabilityCode
/// does.
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{CapabilityCode}")]
public class FileManagerCapability : global::System.IEquatable<FileManagerCapability>
{
    /// <summary>
    /// The only value that takes part in equality and hashing. Two instances with the same code are
    /// equal even if their descriptions differ.
    /// </summary>
    private Morph.CSContracts.Capabilities.FileManagerKnownCapability _capabilityCode;

    /// <summary>
    /// Display text only; ignored by Equals and GetHashCode.
    /// </summary>
    private string _description;

    /// <summary>
    /// Remote file upload capability (entire file loaded into memory upload method).
    /// </summary>
    public static Morph.CSContracts.Capabilities.FileManagerCapability UploadFile =
        new()
        {
            CapabilityCode = FileManagerKnownCapability.UploadFile,
            Description = Morph.CSContracts.Localization.Localizer.Localize<FileManagerCapability>("$GFM_CAP_UPLOAD"),
        };

    /// <summary>
    /// Remote file upload capability (stream upload method).
    /// </summary>
    public static Morph.CSContracts.Capabilities.FileManagerCapability UploadFileViaStream =
        new()
        {
            CapabilityCode = FileManagerKnownCapability.UploadFileViaStream,
            Description = Morph.CSContracts.Localization.Localizer.Localize<FileManagerCapability>("$GFM_CAP_UPLOAD"),
        };

    /// <summary>
    /// Remote file download capability (load entire remote file into memory).
    /// </summary>
    public static Morph.CSContracts.Capabilities.FileManagerCapability DownloadFile =
        new()
        {
            CapabilityCode = FileManagerKnownCapability.DownloadFiles,
            Description = Morph.CSContracts.Localization.Localizer.Localize<FileManagerCapability>("$GFM_CAP_DOWNLOAD"),
        };

    /// <summary>
    /// Remote file download capability (stream whole remote file to provided stream).
    /// </summary>
    public static Morph.CSContracts.Capabilities.FileManagerCapability DownloadFilesViaStream =
        new()
        {
            CapabilityCode = FileManagerKnownCapability.DownloadFilesViaStream,
            Description = Morph.CSContracts.Localization.Localizer.Localize<FileManagerCapability>("$GFM_CAP_DOWNLOAD"),
        };

    /// <summary>
    /// List files remotely capability.
    /// </summary>
    public static readonly Morph.CSContracts.Capabilities.FileManagerCapability ListFiles =
        new()
        {
            CapabilityCode = FileManagerKnownCapability.ListFiles,
            Description = Morph.CSContracts.Localization.Localizer.Localize<FileManagerCapability>("$GFM_CAP_FOLDER_LIST"),
        };

    /// <summary>
    /// Delete remote file capability.
    /// </summary>
    public static readonly Morph.CSContracts.Capabilities.FileManagerCapability DeleteFile =
        new()
        {
            CapabilityCode = FileManagerKnownCapability.DeleteFile,
            Description = Morph.CSContracts.Localization.Localizer.Localize<FileManagerCapability>("$GFM_CAP_FILE_DELETE"),
        };

    /// <summary>
    /// Delete folder capability.
    /// </summary>
    public static readonly Morph.CSContracts.Capabilities.FileManagerCapability DeleteFolder =
        new()
        {
            CapabilityCode = FileManagerKnownCapability.DeleteFolder,
            Description = Morph.CSContracts.Localization.Localizer.Localize<FileManagerCapability>("$GFM_CAP_FOLDER_DELETE"),
        };

    /// <summary>
    /// Rename remote folder capability.
    /// </summary>
    public static readonly Morph.CSContracts.Capabilities.FileManagerCapability RenameFolder =
        new()
        {
            CapabilityCode = FileManagerKnownCapability.RenameFolder,
            Description = Morph.CSContracts.Localization.Localizer.Localize<FileManagerCapability>("$GFM_CAP_FOLDER_RENAME"),
        };

    /// <summary>
    /// Is remote folder exists? capability.
    /// </summary>
    public static readonly Morph.CSContracts.Capabilities.FileManagerCapability CheckIsRemoteFolderExists =
        new()
        {
            CapabilityCode = FileManagerKnownCapability.CheckIsRemoteFolderExists,
            Description = Morph.CSContracts.Localization.Localizer.Localize<FileManagerCapability>("$GFM_CAP_FOLDER_EXISTS"),
        };

    /// <summary>
    /// Is remote file exists? capability.
    /// </summary>
    public static readonly Morph.CSContracts.Capabilities.FileManagerCapability CheckIsRemoteFileExists =
        new()
        {
            CapabilityCode = FileManagerKnownCapability.CheckIsRemoteFileExists,
            Description = Morph.CSContracts.Localization.Localizer.Localize<FileManagerCapability>("$GFM_CAP_FILE_EXISTS"),
        };

    /// <summary>
    /// Create remote folder capability.
    /// </summary>
    public static readonly Morph.CSContracts.Capabilities.FileManagerCapability CreateFolder =
        new()
        {
            CapabilityCode = FileManagerKnownCapability.CreateFolder,
            Description = Morph.CSContracts.Localization.Localizer.Localize<FileManagerCapability>("$GFM_CAP_FOLDER_CREATE"),
        };

    /// <summary>
    /// List files and folders under given folder.
    /// </summary>
    public static readonly Morph.CSContracts.Capabilities.FileManagerCapability ListFilesAndFolders =
        new()
        {
            CapabilityCode = FileManagerKnownCapability.ListFilesAndFolders,
            Description = Morph.CSContracts.Localization.Localizer.Localize<FileManagerCapability>("$GFM_CAP_FOLDER_LIST_RECURSIVE"),
        };

    /// <summary>
    /// Rename remote file capability.
    /// </summary>
    public static readonly Morph.CSContracts.Capabilities.FileManagerCapability RenameFile =
        new()
        {
            CapabilityCode = FileManagerKnownCapability.RenameFile,
            Description = Morph.CSContracts.Localization.Localizer.Localize<FileManagerCapability>("$GFM_CAP_FILE_RENAME"),
        };

    /// <summary>
    /// Is file manager service capable of opening location as path in os file explorer.
    /// </summary>
    public static readonly Morph.CSContracts.Capabilities.FileManagerCapability CanBeOpenedInExplorer =
        new()
        {
            CapabilityCode = FileManagerKnownCapability.CanBeOpenedInExplorer,
            Description = Morph.CSContracts.Localization.Localizer.Localize<FileManagerCapability>("$GFM_CAP_OPEN_IN_EXPLORER"),
        };

    /// <summary>
    /// Is file manager service capable of navigating server directory structure.
    /// </summary>
    public static readonly Morph.CSContracts.Capabilities.FileManagerCapability CanNavigateDirectoryStructure =
        new()
        {
            CapabilityCode = FileManagerKnownCapability.CanNavigateDirectoryStructure,
            Description = Morph.CSContracts.Localization.Localizer.Localize<FileManagerCapability>("$GFM_CAP_FOLDER_NAVIGATION"),
        };

    /// <summary>
    /// Is file manager capable of zip files.
    /// </summary>
    public static readonly Morph.CSContracts.Capabilities.FileManagerCapability ZipFiles =
        new()
        {
            CapabilityCode = FileManagerKnownCapability.ZipFiles,
            Description = Morph.CSContracts.Localization.Localizer.Localize<FileManagerCapability>("$GFM_CAP_ZIP_FILES"),
        };

    /// <summary>
    /// Is file manager capable of zipping folders.
    /// </summary>
    public static readonly Morph.CSContracts.Capabilities.FileManagerCapability ZipFolder =
        new()
        {
            CapabilityCode = FileManagerKnownCapability.ZipFolder,
            Description = Morph.CSContracts.Localization.Localizer.Localize<FileManagerCapability>("$GFM_CAP_ZIP_FOLDER"),
        };

    /// <summary>
    /// Is file manager capable of unzipping files.
    /// </summary>
    public static readonly Morph.CSContracts.Capabilities.FileManagerCapability UnzipFile =
        new()
        {
            CapabilityCode = FileManagerKnownCapability.UnzipFile,
            Description = Morph.CSContracts.Localization.Localizer.Localize<FileManagerCapability>("$GFM_CAP_UNZIP"),
        };

    /// <summary>
    /// Is file manager capable of copying entire folder matching regex to desired destination folder.
    /// </summary>
    public static readonly Morph.CSContracts.Capabilities.FileManagerCapability CopyFolderMatching =
        new()
        {
            CapabilityCode = FileManagerKnownCapability.CopyFolderMatching,
            Description = Morph.CSContracts.Localization.Localizer.Localize<FileManagerCapability>("$GFM_CAP_FOLDER_COPY"),
        };

    /// <summary>
    /// Is file manager capable of copying file matching id list to specified remote folder.
    /// </summary>
    public static readonly Morph.CSContracts.Capabilities.FileManagerCapability CopyListOfFilesMatching =
        new()
        {
            CapabilityCode = FileManagerKnownCapability.CopyListOfFilesMatching,
            Description = Morph.CSContracts.Localization.Localizer.Localize<FileManagerCapability>("$GFM_CAP_FILE_COPY"),
        };

    /// <summary>
    /// Capability enum value.
    /// </summary>
    public Morph.CSContracts.Capabilities.FileManagerKnownCapability CapabilityCode
    {
        get { return _capabilityCode; }
        // Changing the code of an instance already held in a HashSet or used as a dictionary key
        // changes its hash, so it can no longer be found there. The static instances are shared,
        // so setting this on one of them changes it for every holder.
        set { _capabilityCode = value; }
    }

    /// <summary>
    /// Human readable description of capability.
    /// </summary>
    public string Description
    {
        get { return _description; }
        set { _description = value; }
    }

    /// <summary>
    /// Value equality by CapabilityCode alone; Description is not compared.
    /// </summary>
    public bool Equals(FileManagerCapability other)
    {
        if (other is null)
        {
            return false;
        }

        // The cast forces a reference comparison. Without it, the overloaded == calls
        // object.Equals, which enters Equals(object) and comes back here, recursing without end
        // for distinct instances.
        if ((object)this == other)
        {
            return true;
        }

        return CapabilityCode == other.CapabilityCode;
    }
    public override bool Equals(object obj)
    {
        // Null never equals an instance.
        if (obj is null)
        {
            return false;
        }

        // obj is typed object, so this is a plain reference comparison, not the overloaded
        // operator.
        if (this == obj)
        {
            return true;
        }

        // Requires an exact runtime type match. A derived-class instance never equals a base
        // instance through this overload, even with the same code.
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((FileManagerCapability)obj);
    }
    /// <summary>
    /// Hashes CapabilityCode only, matching Equals, so equal instances always hash alike.
    /// </summary>
    public override int GetHashCode() => CapabilityCode.GetHashCode();
    public static bool operator ==(FileManagerCapability left, FileManagerCapability right)
    {
        // object.Equals handles null on either side: two nulls are equal, one null is not.
        // Otherwise it defers to the virtual Equals(object).
        return object.Equals(left, right);
    }
    public static bool operator !=(FileManagerCapability left, FileManagerCapability right)
    {
        // Negates the same check, so == and != always disagree, including for nulls.
        return !object.Equals(left, right);
    }
}
