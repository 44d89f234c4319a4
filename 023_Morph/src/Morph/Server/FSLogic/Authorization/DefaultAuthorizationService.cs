/*
 * Decides whether an initiator meets a set of authorization requirements by running every injected
 * handler over one shared handler context and merging their verdicts. The resource overload builds
 * that context through the factory, and the resourceless overload builds one with no resource.
 * Both reach the same merging loop. A requirement counts as settled once any handler reports it as
 * succeeded or failed. Unsettled requirements or any reported failure make the result a failure;
 * otherwise Success is returned. EnsurePermissionAsync wraps the resource overload and turns a
 * failed result into an exception.
 */
namespace Morph.Server.FSLogic.Authorization
{
    using Morph.Server.FSLogic.Models;
    using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
    using Morph.Server.FSLogic.Models.AuthorizationModels;
    using static Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationResult;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Linq;
    using System.Threading;
    using Ply;

    public class DefaultAuthorizationService : IAuthorizationService
    {
        private IAuthorizationPolicyValidator _validator;

        private IAuthorizationHandlerContextFactory _contextFactory;

        /// <summary>
        /// Handlers run in array order, each once per call. With an empty array, every requirement
        /// stays pending, so any non-empty requirement list fails.
        /// </summary>
        private IAuthorizationHandler[] _handlers;

        private IAuthorizationEvaluator _evaluator;
        
        public DefaultAuthorizationService
            (
            IAuthorizationPolicyValidator validatorRef,
            IAuthorizationHandlerContextFactory contextFactoryRef, 
            IAuthorizationHandler[] handlersRef, 
            IAuthorizationEvaluator evaluatorRef
            )
        {
            _validator = validatorRef;
            _contextFactory = contextFactoryRef;
            _handlers = handlersRef;
            _evaluator = evaluatorRef;

        }

        public async Task<AuthorizationResult> AuthorizeAsync
            (
                InitiatorContext initiatorContext,
                object resource,
                IEnumerable<IAuthorizationRequirement> requirements,
                CancellationToken cancellationToken = default(CancellationToken)
            )
        {
            // Only this overload rejects a null resource. The resourceless overload deliberately
            // passes null and goes straight to the context-based overload, which makes no such
            // check.
            if (resource == null)
            {
                throw new ArgumentNullException(nameof(resource));
            }

            var context = this._contextFactory.CreateContext(requirements, initiatorContext, resource);

            var handlers = this._handlers;

            var handlerNo = 0;

            // Copying into a set means a requirement listed twice only needs settling once. Later
            // removals match by the requirement's own equality.
            var pendingRequirements = new System.Collections.Generic.HashSet<IAuthorizationRequirement>(context.requirements);

            var partiallySucceeded = new System.Collections.Generic.HashSet<IAuthorizationRequirement>();

            var failed = new List<Tuple<IAuthorizationRequirement, AuthorizationFailureReason>>();

            while (handlerNo < handlers.Length)
            {

                var handlerResult = await handlers[handlerNo].HandleAsync(context).ConfigureAwait(false);




                // A success from one handler does not cancel a failure from another. That failure
                // stays in the failed list and still makes the overall result a failure.
                foreach (var succeeded in handlerResult.Succeeded)
                {
                    pendingRequirements.Remove(succeeded);
                }
                foreach (var partial in handlerResult.Succeeded)
                {
                    partiallySucceeded.Add(partial);
                }
                var failedReasons = handlerResult.Failed;

                // Failed requirements also leave the pending set. They are then reported with the
                // handler's own reason rather than the generic not-met one, unless some other
                // requirement is still pending.
                failedReasons.ToList().ForEach(failure => pendingRequirements.Remove(failure.Item1));
                failed.AddRange(handlerResult.Failed);
                handlerNo++;
            }

            foreach (var failure in failed)
            {
                partiallySucceeded.Remove(failure.Item1);
            }

            // Pending requirements take precedence over recorded failures. If any requirement was
            // never settled, only the unsettled ones are returned, each with a not-met reason, and
            // handler failure reasons are dropped. Example: with requirements A and B, handler one
            // succeeds A and handler two fails B; pending is empty and failed holds B, so the
            // failure carries B's reason. If handler two returned nothing instead, B stays pending
            // and gets the not-met reason.
            if (pendingRequirements.Count > 0)

            {
                return NewFailure(pendingRequirements.Select((x) => new Tuple<IAuthorizationRequirement, AuthorizationFailureReason>(
                                               x, new AuthorizationFailureNotMetReason("Unable to authorize the requested action.")
                                               )).ToArray());
            }

            else if (failed.Count > 0)
            {
                // The same requirement can appear here more than once if several handlers failed
                // it.
                return NewFailure(failed.ToArray());
            }

            else
            {
                // An empty requirement list always ends here, whatever the handlers return.
                return Success;
            }


        }

        /// <summary>
        /// Runs the same handler loop and precedence rules as the resource overload, but on a
        /// context the caller has already built.
        /// </summary>
        public async Task<AuthorizationResult> AuthorizeAsync
            (
                InitiatorContext initiatorContext, 
                AuthorizationHandlerContext context, 
                CancellationToken cancellationToken = default(CancellationToken)
            )
        {

            var handlers = this._handlers;

            var handlerNo = 0;

            var pendingRequirements = new System.Collections.Generic.HashSet<IAuthorizationRequirement>(context.requirements);

            var partiallySucceeded = new System.Collections.Generic.HashSet<IAuthorizationRequirement>();

            var failed = new List<Tuple<IAuthorizationRequirement, AuthorizationFailureReason>>();


            while (handlerNo < handlers.Length)
            {
                var handlerResult = await handlers[handlerNo].HandleAsync(context).ConfigureAwait(false);


                foreach (var succeeded in handlerResult.Succeeded)
                {
                    pendingRequirements.Remove(succeeded); 

                }

                foreach (var partial in handlerResult.Succeeded)
                {
                    partiallySucceeded.Add(partial);
                }

                var failedReasons = handlerResult.Failed;

                failedReasons.ToList().ForEach(failure => pendingRequirements.Remove(failure.Item1));
                failed.AddRange(handlerResult.Failed);
                handlerNo++;
            }

            foreach (var failure in failed)
            {
                partiallySucceeded.Remove(failure.Item1);
            }

            if (pendingRequirements.Count > 0)

            {
                return NewFailure
                    (
                        pendingRequirements.Select
                            (
                                (x) => 
                                        new Tuple<IAuthorizationRequirement, AuthorizationFailureReason>
                                        (x, new AuthorizationFailureNotMetReason("Unable to authorize the requested action."))
                            ).ToArray()
                    );
            }

            else if (failed.Count > 0)
            {
                return NewFailure(failed.ToArray());
            }

            else
            {
                return Success;
            }

        }

        /// <summary>
        /// For checks that involve no resource: the context carries none.
        /// </summary>
        public Task<AuthorizationResult> AuthorizeAsync(InitiatorContext initiatorContext, IEnumerable<IAuthorizationRequirement> requirements, CancellationToken cancellationToken)
        {
            // The context is built with a null resource, so handlers see no resource for these
            // checks.
            var context = this._contextFactory.CreateContext(requirements, initiatorContext, null);
            return this.AuthorizeAsync(initiatorContext, context, cancellationToken);
        }

        /// <summary>
        /// Refuses with the given message (an AuthorizationException) unless the requirements are authorized.
        /// </summary>
        public async Task EnsurePermissionAsync(InitiatorContext initiatorContext, object resource, IEnumerable<IAuthorizationRequirement> requirements, string message, CancellationToken cancellationToken)
        {
            var result = await this.AuthorizeAsync(initiatorContext, resource, requirements, cancellationToken).ConfigureAwait(false);
            if (!result.Succeeded)
            {
                // Only the caller's message goes into the exception; the per-requirement reasons
                // in the result are not passed on.
                throw new AuthorizationException(message);
            }
        }
    }
}
