/*
 * Turns an initiator context descriptor back into the InitiatorContext of the computation it
 * points to. It does this by looking up the descriptor's computation id in the shared computations
 * collection.
 */
using System;

using Morph.FSContracts;
using Morph.FSContracts.RunEnvironments;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;

namespace Morph.Server.BusinessLogic
{
    public class InitiatorContextResolvingService : IInitiatorContextResolver
    {
        private readonly IComputationsCollection _computationsCollection;

        public InitiatorContextResolvingService(IComputationsCollection computationsCollection)
        {
            _computationsCollection = computationsCollection;
        }
        /// <summary>
        /// Resolves the initiator context of the computation referenced by the descriptor
        /// </summary>
        /// <param name="initiatorContextDescriptor"></param>
        /// <returns>None if couldn't resolve</returns>
        public FSharpOption<InitiatorContext> TryResolve(InitiatorContextDescriptor initiatorContextDescriptor)
        {
            // Only the computation id from the descriptor is used. Once the computation is gone
            // from the collection, it can no longer be resolved.
            string computationId = initiatorContextDescriptor.GetComputationId();

            // try find computation by id
            if (_computationsCollection.TryGet(computationId, out Computation computation))
            {
                // The stored context is passed through CreateWithForComputationId with the
                // looked-up id rather than returned as is.
                return FSharpOption<InitiatorContext>.Some(computation.InitiatorContext.CreateWithForComputationId(computationId));
            }
            return FSharpOption<InitiatorContext>.None;
        }

        /// <summary>
        /// Does the same lookup as TryResolve, but a missing computation throws, with the id and
        /// descriptor in the message, instead of returning None.
        /// </summary>
        public InitiatorContext Resolve(InitiatorContextDescriptor initiatorContextDescriptor)
        {
            string computationId = initiatorContextDescriptor.GetComputationId();

            // try find computation by id
            if (_computationsCollection.TryGet(computationId, out Computation computation))
            {
                return computation.InitiatorContext.CreateWithForComputationId(computationId);
            }
            else
            {
                throw new Exception($"Computation with id {computationId} not found. Cannot resolve InitiatorContext for {initiatorContextDescriptor}");
            }
        }
    }
}
