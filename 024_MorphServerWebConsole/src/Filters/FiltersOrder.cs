using Morph.Server.Dto.V1.Tasks.TaskTriggers;

namespace Morph.Server.WebConsole.Filters;

/// <summary>
/// Defines specific order value to exert sequence of executions of actions, resource,  etc., as opposed to regular ones defined by <see cref="Order"/>
/// which only resolves vary actions, resources, etc. on the same instance. Therefore,  action, resource, etc., with greater <see cref="Order"/> will run
/// after any action, resource, etc. with less than the one.
/// </summary>
internal static class FiltersOrder
{
    /// <summary>
    /// Lower values run earlier, so authentication comes first. The gaps leave room to slot in new
    /// filters without renumbering.
    /// </summary>
    public const int AuthenticationByHeaders = 1;
    
    public const int SpacePermissionRequited = 3;
    public const int ProtectionTokenRequired = 5;
    public const int ForbidNoLicense = 7;
    public const int ForbidLegacyClient = 8;
    public const int ForbidSp2IncompatibleWriteClient = 9;
    
    /// <summary>
    /// Highest value, so model validation runs only after the auth, permission, license and client
    /// checks have passed.
    /// </summary>
    public const int ModelStateValidation = 10;
}
