using System.Threading.Tasks;
using MorphCmd.Common.RunOptions;

namespace MorphCmd.Common.Services;

public interface IMorphProjectRunnerService
{
    /// <summary>
    /// Runs the project of the options and returns the process exit code: 0 when the project ran,
    /// 1 when the licence, the project or the run failed.
    /// </summary>
    Task<int> Run(RunProjectOptions options);
}
