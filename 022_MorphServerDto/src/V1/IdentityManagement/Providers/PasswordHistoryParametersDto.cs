/*
 * Password history flag and check depth. Upsert requests accept depths from 1 to 10.
 */
namespace Morph.Server.Dto.V1.IdentityManagement.Providers;

public class PasswordHistoryParametersDto
{
    public bool ShouldBeChecked { get; set; }
    public int CheckDepth { get; set; }
}
