/*
 * Lists the parameter kinds, with Unsupported set apart at 999.
 */
using System;

using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// Parameter types supported by the server
    /// </summary>
    [Serializable]
    public enum MorphParameterType
    {
        FilePath = 1,
        /// <summary>
        /// Implicit numbering continues from FilePath = 1, so Text is 2 and ColumnSelector is 10.
        /// </summary>
        Text,
        Checkbox,
        FolderPath,
        Date,
        Calculated,
        FixedList,
        MultipleChoice,
        FileUploads,
        ColumnSelector,

        Unsupported = 999
    }
}
