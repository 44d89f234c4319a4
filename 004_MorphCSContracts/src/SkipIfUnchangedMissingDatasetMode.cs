using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Whether an empty current dataset should be skipped
    ///</summary>
    public enum SkipIfUnchangedMissingDatasetMode
    {
        ///<summary>
        /// Skip when current dataset is empty
        ///</summary>
        [Description("Skip")]
        Skip,

        ///<summary>
        /// Do not skip when current dataset is empty
        ///</summary>
        [Description("Do not skip")]
        DoNotSkip
    }
}
