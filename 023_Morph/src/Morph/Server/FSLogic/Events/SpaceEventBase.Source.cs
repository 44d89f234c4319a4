using System;

namespace Morph.Server.FSLogic.Events
{
    // A space event that says when it happened and where it came from, as the space configuration change
    // builds its base.
    public abstract partial class SpaceEventBase
    {
        /// <summary>Where the space event came from.</summary>
        internal XPublicSpaceConfigurationModule.SpaceEventSource source;

        protected SpaceEventBase(string spaceId, DateTime time, XPublicSpaceConfigurationModule.SpaceEventSource source)
            : this(spaceId)
        {
            this._timestamp = time;
            this.source = source;
        }
    }

    /// <summary>The public part of the space configuration functions that the space events name.</summary>
    public static class XPublicSpaceConfigurationModule
    {
        /// <summary>
        /// Where a space event came from. Nothing in the tree builds a space configuration change or reads its
        /// source, so what a source holds (a user, the config file, the system) cannot be told; it has no cases.
        /// </summary>
        [Serializable]
        public sealed class SpaceEventSource
        {
            private SpaceEventSource()
            {
            }
        }
    }
}
