using System;
using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Comparison mode to skip if unchanged
    ///</summary>
    public enum SkipIfUnchangedChangeDetectionMode
    {
        ///<summary>
        /// Use added or changed rows to decide if dataset changed
        ///</summary>
        [Description("Return added or changed rows compared with the previous run")]
        AddedOrChangedRows,

        ///<summary>
        /// Use missing rows to decide if dataset changed
        ///</summary>
        [Description("Return missing rows compared with the previous run")]
        MissingRows
    }
}
