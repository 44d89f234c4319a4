/*
 * Holds an enabled flag per sign-in provider (email, Google, Microsoft); any provider may be null.
 */
namespace Morph.Server.Dto.V1.WebAutomation.WebSpaces;

public class IdentityProvidersDto
{
    public IdentityProviderDto? Email { get; set; }
    public IdentityProviderDto? Google { get; set; }
    public IdentityProviderDto? Microsoft { get; set; }
}

public class IdentityProviderDto
{
    public bool Enabled { get; set; }

}
