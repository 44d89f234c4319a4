using System.Reflection;
using Morph.CSContracts.Attributes;

[assembly: AnalysisViewVersion("1")]
[assembly: QueryVersion("1")]
[assembly: ProjectVersion("12")]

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
        /// The format version of project and data connector documents this program writes (the assembly's
        /// ProjectVersion, a whole number): documents of a lower version are converted up to it when read.
        /// </summary>
        public static string GetProjectVersion()
        {
            return typeof(ContractsUtil).Assembly.GetCustomAttribute<ProjectVersionAttribute>()?.Version ?? string.Empty;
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
