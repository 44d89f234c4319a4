/*
 * WebTask states, where Hidden is obsolete and Deactivated is 0x010000 (65536).
 */
using System;

namespace Morph.WebHook.ApiModels.WebTask
{
    public enum WebTaskState
    {
        None = 0,
        Active = 1,
        [Obsolete("Use VisibilityScope instead (<1.2.3.*)")]
        Hidden = 2,
        Deactivated = 0x010000
    }
}
