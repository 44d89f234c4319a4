using System;

namespace Morph.CSContracts.DataConnectors.Capsules
{
    /// <summary>
    /// What parts of a connector changed on an edit. Combine the relevant fields into a single
    /// value with a bitwise <c>|</c> when several parts changed.
    /// </summary>
    [Flags]
    public enum CapsuleDiffKinds
    {
        /// <summary>
        /// Zero means no change; combined with other flags it adds nothing. Example: SharedBase |
        /// CapsulePayload equals 5, and testing for SharedAuthShape (2) on it is false.
        /// </summary>
        None                    = 0,

        /// <summary>The connector-neutral base settings changed.</summary>
        SharedBase              = 1 << 0,
        /// <summary>The shared auth shape token changed (shared authorization must be re-run).</summary>
        SharedAuthShape         = 1 << 1,
        /// <summary>The capsule payload changed.</summary>
        CapsulePayload          = 1 << 2,
        /// <summary>Mutable state stored in the capsule changed.</summary>
        CapsuleMutableState     = 1 << 3,
        /// <summary>The names the capsule write service uses: the base settings, the shared authorization and the
        /// capsule (its payload, which the router diff marks; the service tests it as one flag).</summary>
        BaseSettings            = SharedBase,
        SharedAuthorization     = SharedAuthShape,
        Capsule                 = CapsulePayload
    }
}
