/*
 * Letter case that a verification checks for: upper (0) or lower (1).
 */
namespace Morph.CSContracts.Actions.Verify
{
    public enum VerificationCase
    {
        Uppercase = 0,
        Lowercase = 1
    }
}
