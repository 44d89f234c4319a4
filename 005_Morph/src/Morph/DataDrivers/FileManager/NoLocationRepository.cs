/*
 * A repository that persists nothing: Save discards its input and Restore returns an empty array,
 * so no saved locations come back.
 */
using System;
using System.Xml.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Morph.DataDrivers.FileManager {

	public class NoLocationRepository : LocationRepository {

		public NoLocationRepository() {}

		/// <summary>
		/// A shared instance for callers that need no storage. The public constructor still allows
		/// separate instances.
		/// </summary>
		private static readonly NoLocationRepository instance = new();
		public static NoLocationRepository Instance => instance;

		public override Task Save(IEnumerable<XElement> locationsSerialized, CancellationToken token) {
			return Task.CompletedTask;
		}

		public override Task<XElement[]> Restore(CancellationToken token) {
			return Task.FromResult(Array.Empty<XElement>());
		}
	}
}
