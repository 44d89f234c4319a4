using Morph.Server.Sdk.Model.InternalModels;

namespace Morph.Server.Sdk.Model
{
    /// <summary>An upload whose body is written by a callback while it goes out.</summary>
    public class SpaceUploadContiniousStreamRequest
    {
        public string ServerFolder { get; set; }

        public string FileName { get; set; }

        public bool OverwriteExistingFile { get; set; }

        /// <summary>The version of the existing file the upload expects (null: none).</summary>
        public ETag IfMatch { get; set; }
    }
}
