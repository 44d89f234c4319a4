using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// What to do with the columns that are not mentioned in the reorder list
    ///</summary>
    public enum ReorderColumnsNotInListOption
    {
        ///<summary>
        /// Preserve order
        ///</summary>
        [Description("Preserve position")]
        PreservePosition,

        ///<summary>
        /// Move all columns that are not in the list to the left side
        ///</summary>
        [Description("Move all to the left")]
        MoveLeft,

        ///<summary>
        /// Move all columns that are not in the list to the right side
        ///</summary>
        [Description("Move all to the right")]
        MoveRight
    }
}
