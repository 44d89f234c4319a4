using System.IO;

namespace Morph.Server.Sdk.Model
{
    /// <summary>An upload of a file read from a stream of known length into a folder of a space.</summary>
    public class SpaceUploadDataStreamRequest
    {
        public Stream DataStream { get; set; }

        public string FileName { get; set; }

        public long FileSize { get; set; }

        /// <summary>The folder of the space the file goes into ("" or "/" for the root).</summary>
        public string ServerFolder { get; set; }

        /// <summary>True replaces a file of that name; false makes an existing file an error.</summary>
        public bool OverwriteExistingFile { get; set; }
    }
}
