using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// ServiceNow filter type
    ///</summary>
    public enum ServiceNowFilterType
    {
        ///<summary>
        /// Simple filter
        ///</summary>
        [Description("Simple filter")]
        SimpleFilter,

        ///<summary>
        /// Group of filters
        ///</summary>
        [Description("Group of filters")]
        GroupOfFilters,

        ///<summary>
        /// Custom filter
        ///</summary>
        [Description("Custom filter")]
        CustomFilter
    }
}
