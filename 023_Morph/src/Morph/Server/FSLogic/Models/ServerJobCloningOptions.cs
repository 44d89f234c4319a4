using System;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Job cloning options
    /// </summary>
    [Serializable]
    [Flags]
    public enum ServerJobCloningOptions
    {
        /// <summary>
        /// Flags combine: NewJobId | IncludeScheduleWithNewId is 0b11, i.e. 3.
        /// </summary>
        None = 0,
        /// <summary>
        /// Job must be assigned a new id.
        /// </summary>
        NewJobId = 0b1,
        /// <summary>
        /// Job schedule must be cloned with the new schedule id.
        /// </summary>
        IncludeScheduleWithNewId = 0b10
    }
}
