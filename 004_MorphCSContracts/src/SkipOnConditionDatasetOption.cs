using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// SkipOnConditionDatasetOption
    ///</summary>
    public enum SkipOnConditionDatasetOption
    {
        ///<summary>
        /// Return last calculated dataset
        ///</summary>
        [Description("The output of the last calculated action")]
        LastCalculatedOutput,

        ///<summary>
        /// Return empty dataset
        ///</summary>
        [Description("Empty")]
        Empty
    }
}
