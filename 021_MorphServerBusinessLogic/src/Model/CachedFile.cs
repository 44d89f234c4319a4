/*
 * Snapshot of a text file: its path, whether it existed, its last UTC write time, and its content
 * read as UTF-8.
 */
using System;
using System.IO;
using System.Text;

namespace Morph.Server.BusinessLogic.Model
{
    public class CachedFile
    {
        public string FileName { get; set; }
        public string ContentAsText { get; set; }
        public DateTime LastWriteTimeUtc { get; set; }
        public bool FileExists { get; set; }

        public static CachedFile ReadAsText(string fileName)
        {
            // A missing file gives an object with FileExists false and default content and
            // timestamp, not an exception.
            if (!File.Exists(fileName))
                return new CachedFile { FileName = fileName, FileExists = false };

            var fi = new FileInfo(fileName);
            return new CachedFile
            {
                FileExists = true,
                FileName = fileName,
                LastWriteTimeUtc = fi.LastWriteTimeUtc,
                ContentAsText = File.ReadAllText(fileName,Encoding.UTF8)
            };
        }
    }
}
