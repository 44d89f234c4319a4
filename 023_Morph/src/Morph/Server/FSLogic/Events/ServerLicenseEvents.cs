using System;
using Morph.Server.BusinessLogic.Model;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// Why the server licence was evaluated again: the hourly revalidation of the cached key, or a
    /// key that was loaded anew.
    /// </summary>
    [Serializable]
    public sealed class LicenseReEvaluationReason
    {
        public const int RevalidationTag = 0;
        public const int LicenseChangedTag = 1;

        public static LicenseReEvaluationReason Revalidation { get; } = new LicenseReEvaluationReason(RevalidationTag);

        public static LicenseReEvaluationReason LicenseChanged { get; } = new LicenseReEvaluationReason(LicenseChangedTag);

        private LicenseReEvaluationReason(int tag)
        {
            Tag = tag;
        }

        public int Tag { get; }

        public bool IsRevalidation => Tag == RevalidationTag;

        public bool IsLicenseChanged => Tag == LicenseChangedTag;
    }

    /// <summary>
    /// The server licence was evaluated again: the licence before and after, and why.
    /// </summary>
    [Serializable]
    public sealed class ServerLicenseReEvaluatedEvent : EventBase
    {
        public ServerLicenseReEvaluatedEvent(EvaluatedServerLicense previousEvaluatedLicense, EvaluatedServerLicense evaluatedLicense, LicenseReEvaluationReason reason)
        {
            PreviousEvaluatedLicense = previousEvaluatedLicense;
            EvaluatedLicense = evaluatedLicense;
            Reason = reason;
        }

        public EvaluatedServerLicense PreviousEvaluatedLicense { get; }

        public EvaluatedServerLicense EvaluatedLicense { get; }

        public LicenseReEvaluationReason Reason { get; }
    }
}
