using System.ComponentModel;
using System.Collections.Generic;

namespace Morph.CSContracts
{
    ///<summary>
    /// SharedMemoryCommand
    ///</summary>
    public enum SharedMemoryCommandType
    {
        ///<summary>
        /// Remember a key value pair
        ///</summary>
        [Description("Remember")]
        Remember,

        ///<summary>
        /// Recall a value based on key
        ///</summary>
        [Description("Recall")]
        Recall,

        ///<summary>
        /// Recall as a list of values
        ///</summary>
        [Description("Recall a list of keys")]
        RecallList,

        ///<summary>
        /// Increment a key value pair
        ///</summary>
        [Description("Increment")]
        Increment,

        ///<summary>
        /// Forget key
        ///</summary>
        [Description("Forget")]
        Forget,
        ///<summary>
        /// List key/value pairs
        ///</summary>
        [Description("List")]
        List
    }
}
