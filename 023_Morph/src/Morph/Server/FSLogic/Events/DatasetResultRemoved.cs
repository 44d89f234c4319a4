using System;

namespace Morph.Server.FSLogic.Events
{
    [Serializable]
    public class DatasetResultRemoved : EventBase
    {
        public DatasetResultRemoved(string resultId, string spaceNameNormalized)
        {
            this.ResultId = resultId;
            this.SpaceNameNormalized = spaceNameNormalized;
        }

        public string ResultId { get; }

        public string SpaceNameNormalized { get; }
    }
}
