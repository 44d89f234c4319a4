using System.ComponentModel;

namespace Morph.CSContracts
{
    ///<summary>
    /// Notification options for dataflow refresh
    ///</summary>
    public enum PowerBiDataflowRefreshNotifyOption
    {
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
