/*
 * Holds one Lambda build record: its identity, branch, build number, package key, settings,
 * webhook type and environment variables, with no behaviour of its own.
 */
using System;
using System.Collections.Generic;
using Morph.WebHook.ApiModels;
using Newtonsoft.Json;

namespace Morph.WebHook.ApiModels
{
    public class LambdaDto
    {
        public string Id { get; set; }
        public string Branch { get; set; }
        public DateTime CreationDate { get; set; }
        public int Preference { get; set; }
        public int BuildId { get; set; }

        public string S3Key { get; set; }
        /// <summary>
        /// LambdaSettings.Combine overwrites these settings only with an override's non-null
        /// values.
        /// </summary>
        public LambdaSettings Settings { get; set; }

        public WebHookType WebHookType { get; set; }

        public Dictionary<string, string> LambdaEnvironment { get; set; }
    }
}
