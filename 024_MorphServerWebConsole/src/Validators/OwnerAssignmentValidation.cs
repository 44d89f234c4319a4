namespace Morph.Server.WebConsole.Validators
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using Morph.Server.Dto.V1.Owners;
    using Morph.Server.FSLogic.Interfaces;
    using Morph.Server.FSLogic.Models;
    using Morph.Server.FSLogic.Models.Exceptions;
    using Microsoft.FSharp.Core;


    /// <summary>
    /// Web validation for the ownership write contract:
    /// resolve the requested owner userId via <see cref="IOwnerResolutionService"/>,
    /// surface syntax and resolution failures as a field error on
    /// <c>Owner.UserId</c> — one canonical key.
    /// </summary>
    internal static class OwnerAssignmentValidation
    {
        public static readonly string OwnerUserIdField = FieldPath.Of("Owner", "UserId");

        public const string RequiredFieldError = "Required field";

        public const string InvalidUserIdError = "Invalid user id";

        /// <summary>The unresolved assignment (no owner + no view) — the placeholder
        /// returned while the resolution errors are parked in the shared dict.</summary>
        public static readonly OwnerAssignment Unresolved = new OwnerAssignment(FSharpOption<OwnerRef>.None, FSharpOption<OwnerView>.None);

        /// <summary>
        /// NON-THROWING entry point for surfaces that batch several field validations
        /// into one 400. Syntax errors and resolution errors all land in the shared
        /// <paramref name="errors"/> dictionary under <see cref="OwnerUserIdField"/>.
        /// Resolution is skipped when the dictionary already holds errors.
        /// </summary>
        public static async Task<OwnerAssignment> ResolveAsync(
            IOwnerResolutionService resolver,
            IOwnerPresentationService presentation,
            InitiatorContext initiatorContext,
            FSharpOption<OwnerRef> current,
            IHaveOwnerAssignment request,
            Dictionary<string, string> errors,
            CancellationToken cancellationToken)
        {
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var requested = request.Owner;
            var syntax = ValidateSyntax(requested);
            if (syntax is object)
            {
                // A syntax error replaces any message already stored under the owner key; other
                // keys are kept.
                errors[OwnerUserIdField] = syntax;
            }

            // Any earlier error, from this check or from another field, skips the resolver call,
            // so an invalid payload never costs a lookup.
            if (errors.Count > 0)
            {
                return Unresolved;
            }

            // Checked only after the error gate, because a null owner yields no syntax error and
            // has to fall through to here.
            if (requested is null)
            {
                // No owner in the payload = retain (null input ⇒ retain).
                return presentation.ResolveAssignment(FSharpOption<OwnerRef>.None);
            }

            // UserId.FromString runs only on an id that ValidateSyntax has already passed through
            // UserId.IsValid.
            var resolution = await resolver.ResolveAsync(
                initiatorContext,
                current,
                UserId.FromString(requested.UserId),
                cancellationToken);
            if (!resolution.IsValid)
            {
                // A resolution failure goes under the same key as syntax errors, so the page shows
                // it beside the same input.
                errors[OwnerUserIdField] = resolution.Error;
                return Unresolved;
            }

            return presentation.ResolveAssignment(resolution.Owner);
        }

        /// <summary>
        /// Create: a PROVIDED <c>Owner</c> is resolved with no current owner. With no
        /// <c>Owner</c>, the creating user becomes the owner (from
        /// <paramref name="initiatorContext"/>, no resolver call), unless the errors
        /// dict already holds errors, in which case the assignment stays unresolved.
        /// </summary>
        public static Task<OwnerAssignment> ResolveForCreateAsync(
            IOwnerResolutionService resolver,
            IOwnerPresentationService presentation,
            InitiatorContext initiatorContext,
            IHaveOwnerAssignment request,
            Dictionary<string, string> errors,
            CancellationToken cancellationToken)
        {
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // A provided owner is resolved with None as the current owner, because a task being
            // created has no owner yet.
            if (request.Owner is object)
            {
                return ResolveAsync(
                    resolver,
                    presentation,
                    initiatorContext,
                    FSharpOption<OwnerRef>.None,
                    request,
                    errors,
                    cancellationToken);
            }

            // With no owner in the payload, errors from other fields still block the creator
            // fallback, so an invalid create returns Unresolved.
            if (errors.Count > 0)
            {
                return Task.FromResult(Unresolved);
            }

            // The creator comes from the initiator context, so no resolver call is made here.
            return Task.FromResult(ResolveCreator(presentation, initiatorContext));
        }

        /// <summary>
        /// Variant of <see cref="ResolveAsync"/> that FAILS FAST instead of batching
        /// into a caller-owned errors dict: a rejected owner assignment is thrown as
        /// a <see cref="DataValidationError"/> addressing Owner.UserId.
        /// </summary>
        public static async Task<OwnerAssignment> ResolveOrThrowAsync(
            IOwnerResolutionService resolver,
            IOwnerPresentationService presentation,
            InitiatorContext initiatorContext,
            FSharpOption<OwnerRef> current,
            IHaveOwnerAssignment request,
            CancellationToken cancellationToken)
        {
            // A fresh dictionary means the only key that can be filled is OwnerUserIdField, so the
            // lookup below cannot miss.
            var errors = new Dictionary<string, string>();
            var assignment = await ResolveAsync(
                resolver,
                presentation,
                initiatorContext,
                current,
                request,
                errors,
                cancellationToken);
            if (errors.Count > 0)
            {
                throw new DataValidationError(OwnerUserIdField, errors[OwnerUserIdField]);
            }

            return assignment;
        }

        /// <summary>
        /// The token-derived creator assignment (no resolution — the creator is the
        /// principal of the initiating identity by definition).
        /// </summary>
        public static OwnerAssignment ResolveCreator(
            IOwnerPresentationService presentation,
            InitiatorContext initiatorContext)
        {
            return presentation.ResolveAssignment(OwnerRefHelper.FromInitiatorContext(initiatorContext));
        }

        /// <summary>
        /// Syntax-only checks usable without I/O.
        /// </summary>
        private static string ValidateSyntax(OwnerAssignmentDto requested)
        {
            // Null means no owner was requested, so there is nothing to check.
            if (requested is null)
            {
                return null;
            }

            // A blank id is reported as required, before and apart from a malformed id.
            if (string.IsNullOrWhiteSpace(requested.UserId))
            {
                return RequiredFieldError;
            }

            if (!UserId.IsValid(requested.UserId))
            {
                return InvalidUserIdError;
            }

            return null;
        }
    }
}
