namespace Morph.Server.BusinessLogic.Services
{
	using System.Threading.Tasks;
	using Catalog;
	using FSLogic.Models;
	using Microsoft.FSharp.Core;
	using Morph.FSContracts;

	/// <summary>
	/// Represents a feature module that is responsible for managing the repository catalog for a space and
	/// will spin up or down the catalog repository watcher based on the state of the indexing.
	/// </summary>
	public sealed class CatalogRepositoryModule : FeatureModule<CatalogRepository>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CatalogRepositoryModule"/> class.
		/// </summary>
		/// <param name="spaceName">Name of the space.</param>
		/// <param name="featureState">The state.</param>
		public CatalogRepositoryModule(
			string spaceName,
			SpaceFeatureState<CatalogRepository> featureState)
			: base(spaceName, featureState)
		{}

		/// <summary>
		/// Shutdowns the specified feature state.
		/// </summary>
		protected override Task ShutdownAsync(SpaceFeatureState<CatalogRepository> state) => Task.CompletedTask;
	}
}
