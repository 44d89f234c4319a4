namespace Morph.DataDrivers.GoogleApi.Drive
{
    public partial class AmbiguousFile
    {
        /// <summary>
        /// Thrown when a path resolves to several files of the MIME type asked for; the message names the path
        /// and the type.
        /// </summary>
        public AmbiguousFile(string fullPath, string mimeType) : base($"The path {fullPath} identified more than one file of type {mimeType}")
        {
        }
    }
}
