/*
 * Serializable two-value enum in which Anonymous is 0 and is therefore the default value.
 */
using System;

namespace Morph.Server.FSLogic
{
    [Serializable]
    public enum SpaceAccessRestriction
    {
        Anonymous = 0,
        PwdProtected,
    }
}
