/*
 * A folder's name, its full path and an optional server modification time.
 */
using System;

namespace Morph.WebHook.ApiModels.WebHook
{
    public class WebHookFolderDto
    {
        public string Name { get; set; }

        public string FullPath { get; set; }

        public DateTime? ServerModified { get; set; }
    }
}
