namespace Morph.Server.FSLogic.Models.AuthorizationModels
{
    /// <summary>
    /// Marker for one requirement an operation puts on its initiator; the handler registered for the
    /// requirement's type decides it (AuthorizationHandler&lt;TRequirement&gt;).
    /// </summary>
    public interface IAuthorizationRequirement
    {
    }
}
