namespace Morph.Server.BusinessLogic.Services
{
	using System.Threading.Tasks;
	using FSLogic.Models;
	using FSLogic.Services;
	using FSLogic.Services.SpaceManagement;
	using Microsoft.FSharp.Core;

	using Morph.FSContracts;



	/// <summary>
	/// Represents a space tasks feature module.
	/// </summary>
	public sealed class SpaceTasksFeatureModule : FeatureModule<ComposedServerTaskFeature>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SpaceTasksFeatureModule"/> class.
		/// </summary>
		public SpaceTasksFeatureModule(
			string spaceName,
			SpaceFeatureState<ComposedServerTaskFeature> featureState)
			: base(spaceName, featureState)
		{}

		/// <summary>
		/// Shutdowns the specified feature state.
		/// </summary>
		protected override async Task ShutdownAsync(SpaceFeatureState<ComposedServerTaskFeature> state)
		{
			// The state may hold no data, which is an F# None. In that case there is nothing to
			// shut down and the call completes at once.
			var data = state.GetData();
			if (OptionExt.IsSome(data))
			{
				// Value is read only after IsSome has confirmed it, so reading an empty option
				// cannot throw here.
				await data.Value.ShutdownAsync();
			}
		}
	}
}
