using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// What to do with a key that doesn't exist
    ///</summary>
    public enum SharedMemoryIncrementKeyNotExistsOption
    {
        ///<summary>
        /// Create a new key
        ///</summary>
        [Description("Create")]
        Create,

        ///<summary>
        /// Fail 
        ///</summary>
        [Description("Fail")]
        Fail
    }
}
