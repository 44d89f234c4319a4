using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Option of what the name of resulting column should look like
    ///</summary>
    public enum SharedMemoryColumnNameOption
    {
        ///<summary>
        /// Last subkey
        ///</summary>
        [Description("Last subkey")]
        LastSubkey,

        ///<summary>
        /// Full key name
        ///</summary>
        [Description("Full key name")]
        FullKeyName,

        ///<summary>
        /// Custom name
        ///</summary>
        [Description("Custom")]
        Custom
    }
}
