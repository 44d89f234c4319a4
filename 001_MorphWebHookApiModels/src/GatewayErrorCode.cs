namespace Morph.WebHook.ApiModels
{
    /// <summary>
    /// Each error code should be prepended by prefix mapped to corresponding category
    /// </summary>
    public enum GatewayErrorCode
    {
        /// <summary>
        /// Unknown status. Represents no value.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// No error
        /// </summary>
        Ok = -1,
        #region Dropbox related error code
        /// <summary>
        /// Error while authenticating with Dropbox
        /// </summary>
        DropboxAuthFailed = 2001,
        /// <summary>
        /// Error executing ListFolder operation with Dropbox
        /// </summary>
        DropboxListFolderError = 2002,
        #endregion
        #region SharePoint related error code
        /// <summary>
        /// SharePoint authentication failed.
        /// </summary>
        SharepointAuthFailed = 3001,
        /// <summary>
        /// Unable to list SharePoint files.
        /// </summary>
        SharepointListFilesError = 3002,
        /// <summary>
        /// Reached maximum number of subscriptions allowed by SharePoint.
        /// </summary>
        SharepointMaximumNumberOfSubscriptionsReached = 3003,
        /// <summary>
        /// Unable to create subscription.
        /// </summary>
        SharepointSubscriptionError = 3004,
        #endregion
        #region WebHook related error codes
        /// <summary>
        /// WebHook is in wrong state.
        /// </summary>
        WebHookStatusError = 1, 
        /// <summary>
        /// WebHook POP endpoint was disabled due to repeated failures.
        /// </summary>
        WebHookPopDisabled = WebHookStatusError + 1,
        /// <summary>
        /// WebHook PEEK endpoint was disabled due to repeated failures.
        /// </summary>
        WebHookPeekDisabled = WebHookStatusError + 2,
        /// <summary>
        /// WebHook PUSH endpoint was disabled due to repeated failures.
        /// </summary>
        WebHookPushDisabled = WebHookStatusError + 3,
        /// <summary>
        /// WebHook user was inactive.
        /// </summary>
        WebHookUserDisabled = WebHookStatusError + 4,
        #endregion
        #region API gateway error codes
        /// <summary>
        /// Unlike the ranges above, these codes follow the webhook codes directly (1 to 5), so a
        /// new code must not take 6 or 7.
        /// </summary>
        GatewayError = 6,
        ETagMismatch = GatewayError + 1,
        #endregion
        #region Client error codes
        /// <summary>
        /// Client is currently inactive.
        /// </summary>
        ClientInactive = 1001,
        /// <summary>
        /// Client codes start at 1001.
        /// </summary>
        ClientWebHookQuotaExhausted = ClientInactive + 1,
        #endregion
    }
}
