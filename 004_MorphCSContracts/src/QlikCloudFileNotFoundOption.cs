using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Source file not found behaviour
    ///</summary>
    public enum QlikCloudFileNotFoundOption
    {
        ///<summary>
        /// Fail
        ///</summary>
        [Description("Fail")]
        Fail,

        ///<summary>
        /// DoNothing
        ///</summary>
        [Description("Do nothing")]
        DoNothing,
    }
}
