/*
 * Declares the in-memory store of active computations keyed by computation id: try-style lookup
 * and removal, adding, filtered searches, and a per-space count of computations by event source.
 */
using System.Collections.Generic;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.ValueObjects;
using Morph.Server.BusinessLogic.Services.ComputationServices;

namespace Morph.Server.BusinessLogic.Services
{
    /// <summary>
    /// Represents an in-memory placeholder for all active computation
    /// </summary>
	public interface IComputationsCollection
	{
		bool TryGet(string computationId,
					out Computation computationMetadata);
        
        void Add(Computation computationMetadata);

        bool TryRemove(string computationId, out Computation computationMetadata);

        Computation[] Search(ComputationsSearchFilter filter);

        IEnumerable<KeyValuePair<string, Computation>> AllActiveEntities();

        /// <summary>
        /// Takes an arbitrary predicate, unlike Search, which is limited to what a
        /// ComputationsSearchFilter can express.
        /// </summary>
        IEnumerable<KeyValuePair<string, Computation>> ActiveWithFilter(System.Func<Computation, bool> filter);

        int GetActiveCountPerEventSource(string spaceNameNormalized, RunSessionSourceType eventSource);
	}
}
