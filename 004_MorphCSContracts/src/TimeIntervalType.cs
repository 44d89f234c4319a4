using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Time interval type
    ///</summary>
    public enum TimeIntervalType
    {
        ///<summary>
        /// Second(s)
        ///</summary>
        [Description("Second(s)")]
        Second,

        ///<summary>
        /// Minute(s)
        ///</summary>
        [Description("Minute(s)")]
        Minute,

        ///<summary>
        /// Hour(s)
        ///</summary>
        [Description("Hour(s)")]
        Hour
    }
}
