/*
 * User identity that adds a FullName to the shared identity fields.
 */
namespace Morph.Server.BusinessLogic.Model.WindowsIdentities
{
    public sealed class AdUser: AdIdentityBase
    {
        public string? FullName { get; set; }
    }
}
