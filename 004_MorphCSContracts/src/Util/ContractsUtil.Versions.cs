using System.Reflection;
using Morph.CSContracts.Attributes;

[assembly: AnalysisViewVersion("1")]
[assembly: QueryVersion("1")]

namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        /// <summary>
        /// The version of the analysis view format this program writes (the assembly's AnalysisViewVersion).
        /// </summary>
        public static string GetAnalysisViewVersion()
        {
            return typeof(ContractsUtil).Assembly.GetCustomAttribute<AnalysisViewVersionAttribute>()?.Version ?? string.Empty;
        }

        /// <summary>
        /// The version of the query format this program writes (the assembly's QueryVersion).
        /// </summary>
        public static string GetQueryVersion()
        {
            return typeof(ContractsUtil).Assembly.GetCustomAttribute<QueryVersionAttribute>()?.Version ?? string.Empty;
        }

        /// <summary>
        /// The version of the contracts library (the program version the repositories record with their migrations).
        /// </summary>
        public static System.Version GetVersion()
        {
            return typeof(ContractsUtil).Assembly.GetName().Version;
        }
    }
}
