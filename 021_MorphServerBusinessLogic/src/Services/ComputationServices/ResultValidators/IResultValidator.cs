using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators
{
    /// <summary>
    /// Contract of a result validator which is invoked after a computation is done.
    /// Validators checks if a result matches an expectation.
    /// </summary>
    public interface  IResultValidator
    {
        /// <summary>
        /// Validate if a final computation state matches an expectation.
        /// </summary>
        Task<ComputationResult> Validate(Computation computation, ComputationResult computationResult);
    }
}
