namespace Morph.Server.Dto.V1.FileUpload
{
    /// <summary>
    /// Represents a definition of file.
    /// </summary>
    public class UploadedFileETagDto
    {
        /// <summary>
        /// Gets or sets unix time of the last updates made to the file.
        /// </summary>
        public long? LastUpdatedUnixTime { get; set; }

        /// <summary>
        /// Gets or sets the size of the file.
        /// </summary>
        public long? Size { get; set; }

        /// <summary>
        /// Gets UploadedFileETagDto.None instance that represents None eTag.
        /// </summary>
        public static UploadedFileETagDto None => new UploadedFileETagDto();
    }
}
