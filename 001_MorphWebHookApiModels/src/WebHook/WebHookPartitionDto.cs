/*
 * A partition's name, its id and an optional creation date.
 */
using System;

namespace Morph.WebHook.ApiModels.WebHook
{
    public class WebHookPartitionDto
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public DateTime? CreationDate { get; set; }
    }
}
