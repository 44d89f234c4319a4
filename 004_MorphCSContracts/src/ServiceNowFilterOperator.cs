using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// ServiceNow filter logical operator
    ///</summary>
    public enum ServiceNowFilterOperator
    {
        ///<summary>
        /// None
        ///</summary>
        [Description("")]
        None,

        ///<summary>
        /// AND
        ///</summary>
        [Description("AND")]
        And,

        ///<summary>
        /// OR
        ///</summary>
        [Description("OR")]
        Or
    }
}
