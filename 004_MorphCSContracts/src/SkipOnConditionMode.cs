using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// SkipOnConditionMode
    ///</summary>
    public enum SkipOnConditionMode
    {
        ///<summary>
        /// Skip the rest of the actions
        ///</summary>
        [Description("Skip the rest of the actions in the table")]
        SkipRest,

        ///<summary>
        /// Skip only the next one action
        ///</summary>
        [Description("Skip only the next action")]
        SkipNext
    }
}
