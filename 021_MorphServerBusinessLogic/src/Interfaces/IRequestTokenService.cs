using Morph.Server.FSLogic.Models.UserSignIn;

namespace Morph.Server.BusinessLogic.Interfaces
{
    /// <summary>
    /// The one-time request tokens (nonces) of the password sign-in, with no ticket: a token given out
    /// here is spent by the sign-in that carries it.
    /// </summary>
    public interface IRequestTokenService
    {
        RequestOneTimeToken Generate();

        bool CheckAndRepay(string value);
    }
}
