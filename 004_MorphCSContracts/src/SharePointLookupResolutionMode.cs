using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// SharePointLookupResolutionMode
    ///</summary>
    public enum SharePointLookupResolutionMode
    {
        ///<summary>
        /// Treat values as IDs
        ///</summary>
        [Description("Treat values as IDs")]
        Transparent,

        ///<summary>
        /// Resolve lookup
        ///</summary>
        [Description("Automatically resolve lookup fields")]
        Resolve
    }
}
