/*
 * Metadata for an uploaded file: its name, S3 key, ETag, encrypted hash and a size held as a long.
 */
namespace Morph.WebHook.ApiModels.WebTask
{
    public class UploadedFile
    {
        public UploadedFile()
        {
            
        }

        public string FileName { get; set; }

        public string S3Key { get; set; }

        public string ETag { get; set; }

        public string EncryptedHash { get; set; }

        public long Size { get; set; }
    }
}
