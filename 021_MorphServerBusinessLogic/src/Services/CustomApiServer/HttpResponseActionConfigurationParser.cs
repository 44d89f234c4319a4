/*
 * Turns an optional computation result into an API response configuration: a Text value is read as
 * JSON, any other value or None keeps the defaults, errors are rethrown with the key named, and
 * FileDownloadOptions is always filled in.
 */
using System;
using Morph.CSContracts.ApiServer;
using Morph.DataDrivers.Providers;
using Morph.FSContracts;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.CustomApiServer;
using Newtonsoft.Json;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer;

public static class HttpResponseActionConfigurationParser
{
    public static ApiServerResponseConfig ParseResponseConfig(
        Microsoft.FSharp.Core.FSharpOption<ComputationResultRecordValue> configString, string responseConfigKey)
    {
        ApiServerResponseConfig config = new ApiServerResponseConfig();
        if (configString.IsSome())
        {
            try
            {
                // Values that are not Text are ignored without error and yield a default
                // configuration.
                if (configString.Value is ComputationResultRecordValue.Text configJson)
                {
                    config = JsonConvert.DeserializeObject<ApiServerResponseConfig>(configJson.value)
                             ?? new ApiServerResponseConfig();
                }
            }
            catch (Exception e)
            {
                // Wraps any deserialization failure so that the message names the
                // responseConfigKey that held the bad JSON.
                throw new Exception("Unable to deserialize configuration string in " + responseConfigKey, e);
            }
        }

        // This also covers JSON without that field. Note that JSON "null" deserializes to null,
        // which is replaced with default settings above.
        config.FileDownloadOptions =
            config.FileDownloadOptions ?? new ApiServerResponseConfig.FileDownloadConfiguration();
        return config;
    }
}
