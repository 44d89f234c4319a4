using System;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.EventBusEvents.SpaceFeatures;

/// <summary>
/// A feature module of one space changed its state; the data holds the space and both states. It is an event of
/// that space (the scheduler hub takes it among the space events).
/// </summary>
public abstract class SpaceFeatureStateChangedBase<TModel> : SpaceEventBase
{
    protected SpaceFeatureStateChangedBase(SpaceFeatureStateChangedData<TModel> data)
        : base((data ?? throw new ArgumentNullException(nameof(data))).spaceName)
    {
        Data = data;
    }

    public SpaceFeatureStateChangedData<TModel> Data { get; }

    public SpaceFeatureState<TModel> PrevState => Data.prevState;

    public SpaceFeatureState<TModel> NewState => Data.newState;
}

/// <summary>
/// The feature modules of several spaces changed their states in one rebuild, one entry per space.
/// </summary>
public abstract class SpaceFeatureMultiStateChangedBase<TModel> : EventBase
{
    protected SpaceFeatureMultiStateChangedBase(SpaceFeatureStateChangedData<TModel>[] data)
    {
        Data = data ?? throw new ArgumentNullException(nameof(data));
    }

    public SpaceFeatureStateChangedData<TModel>[] Data { get; }
}
