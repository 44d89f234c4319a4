using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Regular expression capture mode enum.
    ///</summary>
    public enum RegExpCaptureMode
    {
        ///<summary>
        /// Matches only
        ///</summary>
        [Description("Matches only")]
        MatchesOnly,

        ///<summary>
        /// Groups only
        ///</summary>
        [Description("Groups only")]
        GroupsOnly,

        ///<summary>
        /// Matches and Groups
        ///</summary>
        [Description("Matches and groups")]
        MatchesAndGroups
    }
}
