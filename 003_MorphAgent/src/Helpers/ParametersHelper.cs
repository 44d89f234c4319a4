/*
 * Turns the agent's command-line key/value pairs into an AgentStartupParameters object. Four GUID
 * values are parsed under required or optional rules, while the name, the dispatcher SID and the
 * logging settings are copied when present.
 */
using Morph.Agent.Model;

namespace Morph.Agent.Helpers
{
    /// <summary>
    /// Вспомогательный класс, который формирует объект 
    /// </summary>
    internal static class ParametersHelper
    {
        public static AgentStartupParameters ExtractParameters(Dictionary<string, string> paramsDict)
        {
            var parameters = new AgentStartupParameters();

            // Keys are looked up in lowercase, so the dictionary must hold lowercase keys unless
            // its comparer ignores case; configid is the only optional GUID.
            parameters.AgentInstanceId = ParseGuid(paramsDict, "agentinstanceid", isRequired: true);
            parameters.ConfigId = ParseGuid(paramsDict, "configid", isRequired: false);
            parameters.AgentDispatcherId = ParseGuid(paramsDict, "agentdispatcherid", isRequired: true);
            parameters.ServerInstanceId = ParseGuid(paramsDict, "serverinstanceid", isRequired: true);

            if (paramsDict.TryGetValue("agentname", out string agentName))
                parameters.AgentName = agentName;

            // logging parameters
            parameters.LoggingParameters = AgentStartupLoggingParameters.FromCommandLine(paramsDict);

            // The lowered key is dispatchersid; when it is absent the property keeps its default
            // value.
            if (paramsDict.TryGetValue("DispatcherSid".ToLowerInvariant(), out string dispatcherSid))
                parameters.DispatcherSid = dispatcherSid;

            return parameters;
        }

        /// <summary>
        /// Пытается спарсить параметр с Guid-ом
        /// </summary>
        /// <param name="paramsDict"></param>
        /// <param name="key"></param>
        /// <param name="isRequired"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private static Guid ParseGuid(Dictionary<string, string> paramsDict, string key, bool isRequired)
        {
            // A value that is present but malformed throws even when the key is optional; only an
            // absent optional key yields Guid.Empty.
            if (paramsDict.TryGetValue(key, out string guidStr))
            {
                if (!Guid.TryParse(guidStr, out Guid guidOut))
                    throw new Exception($"The '{key}' is malformed. Expected: GUID like '8de5b50a-2d65-44f4-9e86-660c2408fb06'");
                
                return guidOut;
            }
            else
            {
                if (isRequired)
                    throw new Exception($"The '{key}' is not set");

                return Guid.Empty;
            }
        }
    }
}
