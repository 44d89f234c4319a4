/*
 * Checks the result of a computed-link run. A successful scalar result must parse as an absolute
 * URI and must not start with "/". Otherwise it is replaced by a failure holding one error that
 * names this validator. Failed results and non-scalar payloads pass through unchanged.
 */
using System;
using System.Threading.Tasks;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models;
using Morph.CSContracts.Errors;
using Morph.CSContracts.Locations;


namespace Morph.Server.BusinessLogic.Services.ComputationServices.ResultValidators
{
    public class ComputedLinkValidator : IResultValidator
    {
        public Task<ComputationResult> Validate(Computation computation, ComputationResult computationResult)
        {
            if (computationResult is ComputationResult.Success success)
            {
                if (success.payload is ComputationResultSuccessPayload.Scalar scalar)
                {
                    // Rooted paths such as "/reports/a" are rejected separately because
                    // Uri.TryCreate can take them as absolute file URIs on Unix-like hosts; a null
                    // value fails TryCreate, so StartsWith is never reached.
                    if (!System.Uri.TryCreate(scalar.value, UriKind.Absolute, out _) || scalar.value.StartsWith("/"))
                        return Task.FromResult(ComputationResult.NewFailure(new[] 
                            { 
                                new MorphError
                                ( 
                                    new Error
                                    (
                                        "The result is not a valid URL",
                                        Location.Of("ComputedLinkValidator")
                                    )
                                )
                            }));
                }
            }
            
            return Task.FromResult(computationResult);
        }
    }
}
