using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// The type of system information
    ///</summary>
    public enum SystemInformation
    {
        ///<summary>
        /// Current Windows account
        ///</summary>
        [Description("Windows account of the current Windows process")]
        WindowsAccount,

        ///<summary>
        /// Identity of the user that triggered the workflow (if it was triggered over the WCF API)
        ///</summary>
        [Description("Windows identity of the user that triggered the workflow")]
        WindowsIdentity,

        /// <summary>
        /// Free RAM, MB
        /// </summary>
        [Description("Free RAM, MB")]
        FreeRam,

        /// <summary>
        /// Current machine name
        /// </summary>
        [Description("Current machine name")]
        MachineName,

        /// <summary>
        /// UTC offset
        /// </summary>
        [Description("UTC offset")]
        UtcOffset,

        /// <summary>
        /// Temporary directory
        /// </summary>
        [Description("Temporary directory")]
        TemporaryDirectory,

        /// <summary>
        /// Run session ID
        /// </summary>
        [Description("Workflow run ID")]
        RunSessionId
    }
}
