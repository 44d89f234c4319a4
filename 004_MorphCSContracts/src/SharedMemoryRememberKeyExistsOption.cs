using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Remember key already exists options
    ///</summary>
    public enum SharedMemoryRememberKeyExistsOption
    {
        ///<summary>
        /// Update value
        ///</summary>
        [Description("Update value")]
        UpdateValue,

        ///<summary>
        /// Fail
        ///</summary>
        [Description("Fail")]
        Fail,
        ///<summary>
        /// Do nothing
        ///</summary>
        [Description("Do nothing")]
        DoNothing
    }
}
