using System.Threading.Tasks;

using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Defines module operating on a space-based configurations
    /// </summary>
    public interface ISpaceFeatureModule<TModel> : IHasSpaceName
    {
        /// <summary>
        /// Replaces the whole feature state for the module's space; read it back through
        /// FeatureState.
        /// </summary>
        Task SetStateAsync(SpaceFeatureState<TModel> state);
        SpaceFeatureState<TModel> FeatureState { get; }
    }
}
