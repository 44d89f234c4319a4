using System;

namespace Morph.Server.FSLogic.Models.Triggers
{
    /// <summary>
    /// Whether a trigger source controller may answer TryGetSingle from what it holds or must read the trigger
    /// again (an F# union). No file builds or matches one of its cases, so none is written here.
    /// </summary>
    [Serializable]
    public abstract class TriggerCaching
    {
        private protected TriggerCaching()
        {
        }
    }
}
