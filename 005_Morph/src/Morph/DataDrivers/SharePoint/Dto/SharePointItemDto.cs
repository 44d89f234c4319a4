namespace Morph.DataDrivers.SharePoint.Dto
{
    using Newtonsoft.Json;
    using System;
    using System.IO;

    /// <summary>
    /// Is a file or a folder starting from SP list API version 2.0.
    /// </summary>
    public sealed class SharePointItem
    {
        /// <summary>
        /// List item ID.
        /// </summary>
        [JsonProperty("Id")]
        public int? Id { get; set; }

        /// <summary>
        /// Unique element identifier (usually a GUID).
        /// </summary>
        [JsonProperty("UniqueId")]
        public Guid? UniqueId { get; set; }

        /// <summary>
        /// Visible title (if present) or document/file name.
        /// </summary>
        [JsonProperty("Title")]
        public string Title { get; set; }

        /// <summary>
        /// File or folder name; when null, Extension falls back to Title.
        /// </summary>
        [JsonProperty("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Server-absolute path (site-relative) to the file url, for example /sites/XXX/Shared Documents/report.xlsx.
        /// </summary>
        [JsonProperty("ServerRelativeUrl")]
        public string ServerRelativeUrl { get; set; }

        /// <summary>
        /// Object for decoding a web url into a server-relative path.
        /// </summary>
        [JsonProperty("ServerRelativePath")]
        public SharePointDecodedUrl ServerRelativePath { get; set; }

        /// <summary>
        /// Element creation date (also "TimeCreated").
        /// </summary>
        [JsonProperty("TimeCreated")]
        public DateTimeOffset? Created { get; set; }

        /// <summary>
        /// Element last modification date (also "TimeLastModified").
        /// </summary>
        [JsonProperty("TimeLastModified")]
        public DateTimeOffset? LastModified { get; set; }

        /// <summary>
        /// Author.
        /// </summary>
        [JsonProperty("Author")]
        public SharePointUserReference Author { get; set; }

        /// <summary>
        /// A user who modified an element for the last time.
        /// </summary>
        [JsonProperty("ModifiedBy")]
        public SharePointUserReference ModifiedBy { get; set; }

        /// <summary>
        /// Alternate name some queries use for the creator; filled independently of Author.
        /// </summary>
        [JsonProperty("CreatedBy")]
        public SharePointUserReference CreatedBy { get; set; }

        /// <summary>
        /// Alternate name some queries use for the last modifier; filled independently of
        /// ModifiedBy.
        /// </summary>
        [JsonProperty("Editor")]
        public SharePointUserReference Editor { get; set; }

        /// <summary>
        /// Item count of the folder.
        /// Serves as one of the signals that this item is Folder.
        /// </summary>
        [JsonProperty("ItemCount")]
        public int? ItemCount { get; set; }

        /// <summary>
        /// File size.
        /// </summary>
        [JsonProperty("Length")]
        public long? Length { get; set; }

        /// <summary>
        /// Raw file size field of list item queries.
        /// </summary>
        [JsonProperty("File_x0020_Size")]
        public string FileSizeRaw { get; set; }

        /// <summary>
        /// Field for expansion Expand=ListItemAllFields.
        /// </summary>
        [JsonProperty("ListItemAllFields")]
        public SharePointListItemFields ListItemAllFields { get; set; }

        /// <summary>
        /// File portion: only appears if Expand=File is explicitly requested.
        /// </summary>
        [JsonProperty("File")]
        public SharePointFile File { get; set; }

        /// <summary>
        /// Folder part: appears only if Expand=Folder is explicitly requested.
        /// </summary>
        [JsonProperty("Folder")]
        public SharePointFolder Folder { get; set; }

        /// <summary>
        /// Object type: "0" is file, "1" is folder.
        /// </summary>
        [JsonProperty("FileSystemObjectType")]
        public int? FileSystemObjectType { get; set; }

        /// <summary>
        /// An item is a file if one of these holds, in this order:
        /// FileSystemObjectType == 0 → File section present → attribute signs (Length, FileSizeRaw).
        /// </summary>
        [JsonIgnore]
        public bool IsFile =>
            (FileSystemObjectType == 0) ||
            File != null ||
            (Length != null || !string.IsNullOrEmpty(FileSizeRaw));

        /// <summary>
        /// An item is a folder if FileSystemObjectType == 1, or the Folder section is present,
        /// or ItemCount is present and not negative.
        /// </summary>
        [JsonIgnore]
        public bool IsFolder =>
            (FileSystemObjectType == 1) ||
            Folder != null ||
            (ItemCount.HasValue && ItemCount.Value >= 0);

        /// <summary>
        /// Extension per file (lowercase, without dot), if applicable.
        /// </summary>
        [JsonIgnore]
        public string Extension => IsFile ? NormalizeExt(Path.GetExtension(this.Name ?? this.Title)) : null;

        /// <summary>
        /// Best available file/folder path:
        /// 1) ServerRelativePath.DecodedUrl;
        /// 2) ServerRelativeUrl;
        /// 3) File/Folder.ServerRelativeUrl.
        /// </summary>
        [JsonIgnore]
        public string FullPath => this.ServerRelativePath?.DecodedUrl ?? this.ServerRelativeUrl ?? this.File?.ServerRelativeUrl ?? this.Folder?.ServerRelativeUrl;

        /// <summary>
        /// Maps Path.GetExtension output to a bare lowercase extension: ".XLSX" gives "xlsx", while
        /// null, "" or a lone "." give an empty string.
        /// </summary>
        private static string NormalizeExt(string ext)
        {
            if (string.IsNullOrEmpty(ext))
                return string.Empty;
            // A lone "." has length 1, so it yields an empty string rather than Substring(1)
            // returning "".
            return (ext.StartsWith('.') && ext.Length > 1 ? ext.Substring(1) : string.Empty).ToLower();
        }
    }

    /// <summary>
    /// Fields of list item record
    /// ($expand=ListItemAllFields ?$select=ListItemAllFields/Id,ListItemAllFields/File_x0020_Type,ListItemAllFields/File_x0020_Size,ListItemAllFields/Modified).
    /// </summary>
    public class SharePointListItemFields
    {
        /// <summary>
        /// Id of the list item behind the file, which can differ from the item's own Id when
        /// fetched through a file endpoint.
        /// </summary>
        [JsonProperty("Id")]
        public int? Id { get; set; }

        /// <summary>
        /// Extension as reported by the list field, kept as raw text.
        /// </summary>
        [JsonProperty("File_x0020_Type")]
        public string FileType { get; set; }

        /// <summary>
        /// Size arrives as a string in list item fields, so it is left unparsed here.
        /// </summary>
        [JsonProperty("File_x0020_Size")]
        public string FileSizeRaw { get; set; }

        [JsonProperty("Modified")]
        public DateTimeOffset? Modified { get; set; }
    }
}
