/*
 * Collects FieldError entries for a request to start a catalog command. The only rule checked is
 * that CatalogCommandId is present, and IsValid is true only when no errors were collected.
 */
using Morph.Server.FSLogic.Models;
using System.Collections.Generic;
using System.Linq;
using Morph.Server.FSLogic.Models.Exceptions;

namespace Morph.Server.WebConsole.Validators.VLatest
{
    using Dto = Morph.Server.Dto.V1; // inside the namespace: from here Morph.Server.Dto would be found first
    class CatalogItemCommandValidator
    {
        public List<FieldError> Errors { get; } = new List<FieldError>();

        public bool IsValid => !Errors.Any();

        public CatalogItemCommandValidator ValidateRun(IServerSpace space, Dto.Computations.CatalogEntityStartRequestDto request)
        {
            // Because of the null-conditional, a null request yields a null id, so it records the
            // Required error rather than throwing.
            if (!(request?.CatalogCommandId).HasValue)
            {
                Errors.Add(new FieldError(nameof(request.CatalogCommandId), "CatalogCommandId is required", FieldErrorType.Required));
            }

            return this;
        }
    }
}
