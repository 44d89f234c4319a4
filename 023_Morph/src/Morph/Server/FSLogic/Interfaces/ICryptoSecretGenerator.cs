/*
 * Declares generation of a new secret string with a requested character count.
 */
#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

public interface ICryptoSecretGenerator
{
    string GenerateNewSecret(int charsCount);
}
