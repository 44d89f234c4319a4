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
        Expression,

        ///<summary>
        /// The name the query builder's result grid reads for an expression item (one that can always be
        /// aggregated); declared after Expression so that Expression stays the name saved
        ///</summary>
        Condition = Expression
    }
}
