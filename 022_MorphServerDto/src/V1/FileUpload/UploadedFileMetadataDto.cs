using System;

namespace Morph.Server.Dto.V1.FileUpload
{
    /// <summary>
    /// Represents a metadata of file that is expected to be uploaded to the server using File Upload API.
    /// </summary>
    public class UploadedFileMetadataDto
    {
        /// <summary>
        /// Gets or sets when the file has been last modified.
        /// </summary>
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// Gets or sets the precondition that specifies that the operation should only be performed on the resource if the etag given matches the etag of the existing resource.
        /// </summary>
        public UploadedFileETagDto IfMatch { get; set; }
    }
}
