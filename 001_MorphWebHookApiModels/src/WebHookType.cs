using System;

namespace Morph.WebHook.ApiModels
{
    /// <summary>
    /// The webhook type.
    /// </summary>
    public enum WebHookType
    {
        /// <summary>
        /// Unknown, used as default value. Should never appear.
        /// </summary>
        None = 0,
        /// <summary>
        /// Client's default gateway.
        /// </summary>
        Default = 1,
        /// <summary>
        /// Client's default internal gateway.
        /// </summary>
        DefaultBeta = 1001,

        /// <summary>
        /// Slack gateway.
        /// </summary>
        [Obsolete("Not supported yet", true)]
        Slack = 2,
        /// <summary>
        /// Client's default internal gateway.
        /// </summary>
        [Obsolete("Not supported yet", true)]
        SlackBeta = 1002,


        /// <summary>
        /// Dropbox gateway.
        /// </summary>
        Dropbox = 3,
        /// <summary>
        /// Client's default internal gateway.
        /// </summary>
        DropboxBeta = 1003,


        /// <summary>
        /// SharePoint documents
        /// </summary>
        SharePoint = 4,
        /// <summary>
        /// Client's default internal gateway.
        /// </summary>
        SharePointBeta = 1004,

        /// <summary>
        /// SharePoint list
        /// </summary>
        SharePointList = 5,
        /// <summary>
        /// Client's default internal gateway.
        /// </summary>
        SharePointListBeta = 1005,

        /// <summary>
        /// customer
        /// </summary>
        Custom = 10001
    }
}
