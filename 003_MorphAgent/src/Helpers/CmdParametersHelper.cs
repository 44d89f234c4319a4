namespace Morph.Agent.Helpers
{
    /// <summary>
    /// Reads the worker's command line, given by the dispatcher as "-Key value" pairs
    /// (-AgentInstanceId &lt;guid&gt; -agentname "Worker A" ...), into a dictionary of values by key.
    /// </summary>
    internal static class CmdParametersHelper
    {
        /// <summary>
        /// Keys lose their leading '-' and are lowered; lookups ignore case. A key followed
        /// by another key or by nothing gets an empty value; a later key of the same name wins.
        /// </summary>
        public static Dictionary<string, string> ParseParams(string[] args)
        {
            var parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < args.Length; i++)
            {
                if (!IsKey(args[i]))
                {
                    continue;
                }

                var key = args[i].TrimStart('-').ToLowerInvariant();
                var value = string.Empty;
                if (i + 1 < args.Length && !IsKey(args[i + 1]))
                {
                    value = args[i + 1];
                    i++;
                }

                parameters[key] = value;
            }

            return parameters;
        }

        private static bool IsKey(string arg)
        {
            return arg.Length > 1 && arg[0] == '-' && !char.IsDigit(arg[1]);
        }
    }
}
