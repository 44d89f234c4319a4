using System;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// A space feature module (of the feature featureType names) moved from one state to another.
    /// </summary>
    [Serializable]
    public sealed class SpaceFeatureStateChangedData<TModel>
    {
        public SpaceFeatureStateChangedData(string spaceName, SpaceFeatureType featureType, SpaceFeatureState<TModel> prevState, SpaceFeatureState<TModel> newState)
        {
            this.spaceName = spaceName;
            this.featureType = featureType;
            this.prevState = prevState;
            this.newState = newState;
        }

        public string spaceName { get; }

        public SpaceFeatureType featureType { get; }

        public SpaceFeatureState<TModel> prevState { get; }

        public SpaceFeatureState<TModel> newState { get; }
    }
}
