/*
 * Placeholder tracker for computations tied to no item. HasTracking is false and all three item
 * properties stay null. The private constructor leaves Instance as the only one.
 */
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.ComputationServices.TrackingData
{
    public class NoItemTrack : IDataTracker
    {
        private NoItemTrack() { }

        public string ItemTypeString { get; }

        public object ItemTypeObject { get; }

        public string ItemTrackId { get; }

        public bool HasTracking => false;

        public static readonly NoItemTrack Instance = new NoItemTrack();
    }
}
