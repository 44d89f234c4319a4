using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Source file already exists behaviour
    ///</summary>
    public enum QlikCloudFileExistsOption
    {
        ///<summary>
        /// Overwrite
        ///</summary>
        [Description("Overwrite")]
        Overwrite,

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
