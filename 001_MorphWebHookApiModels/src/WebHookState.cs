using System;

namespace Morph.WebHook.ApiModels
{
    /// <summary>
    /// Lifecycle state of the webhook
    /// </summary>
    [Flags]
    public enum WebHookState
    {
        /// <summary>
        /// Flags combine, so test them with HasFlag or a bitwise AND rather than equality.
        /// </summary>
        None = 0,

        // Ready states
        PushEnabled = 1,
        /// <summary>
        /// Bit 1 (value 2) is skipped.
        /// </summary>
        PeekEnabled = 1 << 2,
        PopEnabled = 1 << 3,

        /// <summary>
        /// The webhook has a ready state
        /// </summary>
        Active = 127,

        // Error states
        /// <summary>
        /// We are doing the first time setup
        /// </summary>
        PendingConfiguration = 1 << 8,

        /// <summary>
        /// There was an error in the build pipeline and the webhook needs manual intervention
        /// </summary>
        HasErrors = 1 << 9,

        /// <summary>
        /// Indicates whether this webhook is enabled
        /// </summary>
        Deactivated = 1 << 16
    }
}
