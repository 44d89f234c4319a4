/*
 * Checks a catalog entity before it is created, adding FieldError entries to Errors and returning
 * itself for chaining. A blank DisplayName is reported as required. Result.TypeCode must parse as
 * a CatalogEntityType. For a StaticLink, StaticUri is required and must be an absolute URI.
 * IsValid is true only when no errors were added.
 */
using Morph.Server.BusinessLogic.Catalog;
using Morph.Server.FSLogic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.Server.FSLogic.Models.Exceptions;
using DtoModels = Morph.Server.Dto.Catalog;

namespace Morph.Server.WebConsole.Validators.VLatest
{
    class CatalogItemValidator
    {
        public List<FieldError> Errors { get; } = new List<FieldError>();

        public bool IsValid => !Errors.Any();

        private static bool IsValidUri(string uri)
        {
            // A null input becomes an empty string, which does not parse as an absolute URI, so
            // null returns false instead of throwing.
            return Uri.TryCreate((uri ?? string.Empty), UriKind.Absolute, out _);
        }

        public CatalogItemValidator ValidateCreate(IServerSpace space, DtoModels.CatalogEntityDto dto)
        {
            if (string.IsNullOrWhiteSpace(dto.DisplayName))
            {
                Errors.Add(new FieldError(nameof(dto.DisplayName), "Name is required", FieldErrorType.Required));
            }

            // Validate the result
            if (!Enum.TryParse<CatalogEntityType>(dto.Result.TypeCode, true, out var type))
            {
                // The parse ignores case. The error's field path is Result then TypeCode, so the
                // error points at the nested property.
                Errors.Add(new FieldError(new[] { nameof(dto.Result), nameof(dto.Result.TypeCode) }, "TypeCode is invalid", FieldErrorType.Invalid));
            }
            else if (type == CatalogEntityType.StaticLink)
            {
                // StaticUri is checked only for StaticLink. A blank value gets Required and
                // anything else must parse as absolute, so at most one StaticUri error is added.
                if (string.IsNullOrWhiteSpace(dto.Result.StaticUri)) 
                {
                    Errors.Add(new FieldError(new[] { nameof(dto.Result), nameof(dto.Result.StaticUri) }, "URI is required", FieldErrorType.Required));
                }
                else if (!IsValidUri(dto.Result.StaticUri))
                {
                    Errors.Add(new FieldError(new[] { nameof(dto.Result), nameof(dto.Result.StaticUri) }, "URI is not valid", FieldErrorType.Invalid));
                }
            }

            return this;
        }
    }
}
