using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// The Repeat module condition type
    ///</summary>
    public enum RepeatType
    {
        ///<summary>
        /// Repeat the module "until" the result table is empty
        ///</summary>
        [Description("UNTIL result table is empty")]
        RepeatUntil,

        ///<summary>
        /// Repeat the module "while" the result table is empty
        ///</summary>
        [Description("WHILE result table is empty")]
        RepeatWhile
    }
}
