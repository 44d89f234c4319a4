using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// SQL select item type
    ///</summary>
    public enum SqlSelectItemType
    {
        ///<summary>
        /// Column
        ///</summary>
        [Description("Column")]
        Column,

        ///<summary>
        /// Expression
        ///</summary>
        [Description("Expression")]
        Expression
    }
}
