namespace Morph.WebHook.ApiModels.WebHook
{
    /// <summary>
    /// Not a flags enum, but WebHookStatusDto tests the Warning (256) and Error (4096) bits with
    /// HasFlag. AuthorizationFailed is 4096 + 1, so it carries the Error bit.
    /// </summary>
    public enum WebHookStatus
    {
        /// <summary>
        /// No status
        /// </summary>
        None = 0,

        /// <summary>
        /// Webhook is generally fine.
        /// </summary>
        Ok = 1,

        /// <summary>
        /// Webhook authorization failed.
        /// </summary>
        NotAuthorized = 2,

        /// <summary>
        /// Webhook is disabled
        /// </summary>
        Deactivated = 3,

        /// <summary>
        /// Webhook has a non-critical error, unable to pull new messages or message could not be parsed.
        /// </summary>
        Warning = 256,
        /// <summary>
        /// There is a critical error connecting to a webhook.
        /// </summary>
        Error = 4096, 
        /// <summary>
        /// Webhook authorization has expired.
        /// </summary>
        AuthorizationFailed = 4097
    }

    /// <summary>
    /// Webhook status flags. Simple contract to define which methods are currently available for a particular webhook.
    /// </summary>
    /// <example>
    /// Webhook with 'DropboxInternalAccount' type might not have 'push' available due to client endpoint is private and cannot be accessed by the gateway IP so only periodic pulling would work.
    /// </example>
    [System.Flags]
    public enum WebHookFlags
    {
        /// <summary>
        /// Bit 2 is unused.
        /// </summary>
        None = 0,
        PushEnabled = 1,
        PeekEnabled = 4,
        PopEnabled = 8,
        UserEnabled = 16,
        UserDisabled = 256,
        /// <summary>
        /// 127 sets the low seven bits, so it includes every enable bit and UserEnabled, but not
        /// UserDisabled.
        /// </summary>
        Active = 127,
        /// <summary>
        /// An alias of UserDisabled with the same value.
        /// </summary>
        Disabled = UserDisabled
    }
}
