using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.FinishedStrategy
{
    /// <summary>
    /// Common strategy interface
    /// </summary>
    public interface IComputationFinishedStrategy
    {
        /// <summary>
        /// Apply a callback according to an execution policy if necessary
        /// </summary>
        Task ApplyAsync(Computation computation);
    }
}
