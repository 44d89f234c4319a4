using System.ComponentModel;

namespace Morph.CSContracts
{
    /// <summary>
    /// Specifies how to generate a column name for a column that is being saved to memory storage
    /// and then recalled. 
    /// </summary>
    public enum SharedMemoryRecallColumnNameOption
    {
        /// <summary>
        /// Last subkey
        /// </summary>
        [Description("Last subkey")]
        LastSubkey = 0,
        
        /// <summary>
        /// Full key name
        /// </summary>
        [Description("Full key name")]
        FullKeyName = 1,

        /// <summary>
        /// Custom
        /// </summary>
        [Description("Custom")]
        Custom = 2,
    }
}
