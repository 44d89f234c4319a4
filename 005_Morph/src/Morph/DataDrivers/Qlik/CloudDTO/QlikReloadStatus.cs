using System.Runtime.Serialization;

namespace Morph.DataDrivers.Qlik.CloudDTO
{
    /// <summary>
    /// The state of a reload job as the reloads endpoint reports it ("QUEUED", "RELOADING", ...;
    /// names are matched without regard to case). Succeeded and Failed end a reload.
    /// </summary>
    public enum QlikReloadStatus
    {
        Queued,
        Reloading,
        Canceling,
        Succeeded,
        Failed,
        Canceled,
        [EnumMember(Value = "EXCEEDED_LIMIT")]
        ExceededLimit
    }
}
