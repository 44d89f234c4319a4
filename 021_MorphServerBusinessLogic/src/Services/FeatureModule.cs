using System;
using System.Threading.Tasks;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services
{
	/// <summary>
	/// Represents a feature module that is specific to a particular space and that could be enabled or disabled
	/// by <see cref="SpaceFeatureState{TModel}.IsOperating"/> property.
	/// </summary>
	/// <typeparam name="TModel">The type of the model that represents a state of the feature module.</typeparam>
	public abstract class FeatureModule<TModel> : ISpaceFeatureModule<TModel>, IHasSpaceName
	{
		#region IHasSpaceName interface members

		/// <summary> The name of the space that this instance is associated with. </summary>
		public string SpaceName { get; }
		#endregion

		/// <summary> Gets the state of the feature module. </summary>
		public SpaceFeatureState<TModel> FeatureState { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="FeatureModule{TModel}"/> class.
		/// </summary>
		/// <param name="spaceName">Name of the space that is associated with this instance.</param>
		/// <param name="featureState">The state of the feature module.</param>
		protected FeatureModule(string spaceName, SpaceFeatureState<TModel> featureState)
		{
			// Both arguments are required. A null name or state throws, so FeatureState is never
			// null after construction.
			SpaceName = spaceName ?? throw new ArgumentNullException(nameof(spaceName));
			FeatureState = featureState ?? throw new ArgumentNullException(nameof(featureState));
		}

		/// <summary>
		/// Sets the new state of feature module.
		/// </summary>
		public async Task SetStateAsync(SpaceFeatureState<TModel> state)
		{
			// Shutdown runs only on the operating-to-stopped transition, and it is given the old
			// state so the running data can be stopped. A null state throws here on the property
			// access, before the null check below is reached.
			if (FeatureState.IsOperating && !state.IsOperating)
			{
				await ShutdownAsync(FeatureState);
			}

			// The state is replaced only after shutdown completes. If ShutdownAsync throws, the
			// old state stays in place.
			FeatureState = state ?? throw new ArgumentNullException(nameof(state));
		}

		/// <summary>
		/// Shutdowns the specified feature state.
		/// </summary>
		protected abstract Task ShutdownAsync(SpaceFeatureState<TModel> state);
	}
}
