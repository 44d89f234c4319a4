/*
 * Group identity that adds a Name to the shared identity fields.
 */
namespace Morph.Server.BusinessLogic.Model.WindowsIdentities
{
    public sealed class AdGroup: AdIdentityBase
    {
        public string? Name { get; set; }
    }
}
