using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Notification options for dataset refresh
    ///</summary>
    public enum PowerBiDatasetRefreshNotifyOption
    {
        ///<summary>
        /// Notify user on successful/failed completion
        ///</summary>
        [Description("On success/failure")]
        MailOnCompletion,

        ///<summary>
        /// Notify user on failure only
        ///</summary>
        [Description("On failure only")]
        MailOnFailure,

        ///<summary>
        /// Do not notify user
        ///</summary>
        [Description("Do not notify")]
        NoNotification
    }
}
