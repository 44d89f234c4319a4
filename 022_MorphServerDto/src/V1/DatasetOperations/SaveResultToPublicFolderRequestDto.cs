/*
 * Request to save a result file into a folder under a given name and format, with a flag allowing
 * an existing file to be overwritten.
 */
namespace Morph.Server.Dto.V1.DatasetOperations
{
    public sealed class SaveResultToPublicFolderRequestDto
    {
        public string Folder { get; set; }

        public string FileName { get; set; }

        public bool Overwrite { get; set; }

        public ResultFileFormatDto Format { get; set; }
    }
}
