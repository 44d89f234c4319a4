/*
 * Holds two pieces shared by the result validators. NoResultValidator returns any result
 * unchanged; its single shared instance is the factory's fallback. ResultValidatorBase gives
 * derived validators Fail, which turns a message into a failed result holding one error.
 */
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators
{
    public class NoResultValidator : IResultValidator
    {
        public static IResultValidator Instance { get; } = new NoResultValidator();
        public Task<ComputationResult> Validate(Computation computation, ComputationResult computationResult)
        {
            return Task.FromResult(computationResult);
        }
    }
    
    public abstract class ResultValidatorBase
    {
        protected Task<ComputationResult> Fail(string message)
        {
            return Task.FromResult(ComputationResult.NewFailure(new[] 
            {
                new MorphError
                (
                    new Error
                    (
                        message,  
                        Location.Of(this.GetType().Name)
                    )
                )
            }));
        }
    }
}
