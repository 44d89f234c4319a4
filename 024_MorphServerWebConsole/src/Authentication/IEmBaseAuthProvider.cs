/*
 * Contract for checking credentials together with a request token and a client seed.
 */
namespace Morph.Server.WebConsole.Authentication
{
    public interface IEmBaseAuthProvider
    {
        bool Authentificate(string userName, string password, string requestToken, string clientSeed);
    }
}
