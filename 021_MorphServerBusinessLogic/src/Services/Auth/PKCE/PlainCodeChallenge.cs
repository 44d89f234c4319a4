/*
 * Plain PKCE variant: the challenge is the verifier itself, a random hex string drawn once per
 * instance when the field initializes.
 */
using Morph.Server.BusinessLogic.Helper;

namespace Morph.Server.BusinessLogic.Services.Auth.PKCE;

public class PlainCodeChallenge : PkceCodeChallenge {
    public const string Name = "plain";

    public override string Method => Name;
    public override string Challenge => _verifier;
    public override string Verifier => _verifier;

    private readonly string _verifier = CryptoHelper.GenerateRandomHexString(64);
}
