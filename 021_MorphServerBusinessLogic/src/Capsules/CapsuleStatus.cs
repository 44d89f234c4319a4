/*
 * The explicit values keep each status's number fixed even if members are reordered.
 */
namespace Morph.Server.BusinessLogic.Capsules;

public enum CapsuleStatus
{
    NotApplicable = 0,
    AuthorizationRequired = 1,
    Resolved = 2,
    Stale = 3,
}
