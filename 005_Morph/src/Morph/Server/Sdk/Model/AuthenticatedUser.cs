namespace Morph.Server.Sdk.Model
{
    /// <summary>
    /// Who the server takes the caller of a session to be (GET user/me): a real user, a legacy space session,
    /// or anonymous. Exactly one kind answers for a session.
    /// </summary>
    public abstract class AuthenticatedUser
    {
    }

    /// <summary>A user account of the server.</summary>
    public sealed class RealAuthenticatedUser : AuthenticatedUser
    {
        public string UserName { get; set; }
    }

    /// <summary>A session opened on a space with the space's password, before user accounts.</summary>
    public sealed class LegacyAuthenticatedUser : AuthenticatedUser
    {
        public string SpaceName { get; set; }
    }

    /// <summary>
    /// No signed-in user. AnonymousDueWrongSession tells that a session was given but the server did not
    /// know it, rather than an ordinary anonymous access.
    /// </summary>
    public sealed class AnonumousAuthenticatedUser : AuthenticatedUser
    {
        public bool AnonymousDueWrongSession { get; set; }
    }
}
