namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Tells which data item a computation works on, so that computations of one item can be found
/// together. HasTracking is false when the computation tracks no item.
/// </summary>
public interface IDataTracker
{
    string ItemTypeString { get; }

    object ItemTypeObject { get; }

    string ItemTrackId { get; }

    bool HasTracking { get; }
}
