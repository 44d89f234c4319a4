using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Replacement table to return when the action is skipped
    ///</summary>
    public enum SkipIfUnchangedSkippedOutputMode
    {
        /// <summary>
        /// Empty table
        /// </summary>
        [Description("Empty")]
        Empty,

        /// <summary>
        /// Current dataset
        /// </summary>
        [Description("Current dataset")]
        CurrentDataset
    }
}
