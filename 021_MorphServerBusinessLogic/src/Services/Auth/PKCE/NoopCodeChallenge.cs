/*
 * Null-object PKCE challenge: one shared instance behind a private constructor, with method,
 * challenge and verifier all null.
 */
namespace Morph.Server.BusinessLogic.Services.Auth.PKCE;

public class NoopCodeChallenge : PkceCodeChallenge {
    public static readonly NoopCodeChallenge Instance = new();

    private NoopCodeChallenge(){}
    
    public override string Method => null;
    public override string Challenge => null;
    public override string Verifier => null;
}
