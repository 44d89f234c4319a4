using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Recall op fail option
    ///</summary>
    public enum SharedMemoryRecallKeyNotFoundOption
    {
        ///<summary>
        /// Fail the module
        ///</summary>
        [Description("Fail")]
        Fail,

        ///<summary>
        /// Return error
        ///</summary>
        [Description("Return error")]
        ReturnError
    }
}
