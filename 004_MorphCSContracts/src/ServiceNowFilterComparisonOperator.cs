using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// ServiceNow filter comparison operator
    ///</summary>
    public enum ServiceNowFilterComparisonOperator
    {
        ///<summary>
        /// Equals
        ///</summary>
        [Description("Equals")]
        Equals,

        ///<summary>
        /// Does not equal
        ///</summary>
        [Description("Does not equal")]
        NotEquals,

        ///<summary>
        /// Greater than
        ///</summary>
        [Description("Greater than")]
        GreaterThan,

        ///<summary>
        /// Greater than or equal
        ///</summary>
        [Description("Greater than or equal")]
        GreaterThanOrEqual,

        ///<summary>
        /// Less than
        ///</summary>
        [Description("Less than")]
        LessThan,

        ///<summary>
        /// Less than or equal
        ///</summary>
        [Description("Less than or equal")]
        LessThanOrEqual,

        ///<summary>
        /// Contains
        ///</summary>
        [Description("Contains")]
        Contains,

        ///<summary>
        /// Does not contain
        ///</summary>
        [Description("Does not contain")]
        DoesNotContain,

        ///<summary>
        /// Starts with
        ///</summary>
        [Description("Starts with")]
        StartsWith,

        ///<summary>
        /// Ends with
        ///</summary>
        [Description("Ends with")]
        EndsWith,

        ///<summary>
        /// Is empty
        ///</summary>
        [Description("Is empty")]
        IsEmpty,

        ///<summary>
        /// Is not empty
        ///</summary>
        [Description("Is not empty")]
        IsNotEmpty
    }
}
