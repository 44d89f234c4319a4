namespace Morph.Server.BusinessLogic.Model
{
    public class PolicyName
    {
        /// <summary>
        /// Regular admin access policy
        /// </summary>
        public const string AdminAccess = nameof(AdminAccess);

        /// <summary>
        /// No active directory access, no space access
        /// </summary>
        public const string RescueAdminAccess = nameof(RescueAdminAccess);
    }
}
