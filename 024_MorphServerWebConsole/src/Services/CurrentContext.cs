using Morph.Server.FSLogic.Models;

namespace Morph.Server.WebConsole.Services
{
    /// <summary>
    /// The space and the initiator of one request, set by RequireSpaceContextAttribute;
    /// a request that names no space leaves <see cref="Space"/> null.
    /// </summary>
    public class CurrentContext : ICurrentContext
    {
        public IServerSpace Space { get; private set; }

        public InitiatorContext InitiatorContext { get; private set; }

        public void SetServerSpace(IServerSpace space)
        {
            Space = space;
        }

        public void SetInitiatorContext(InitiatorContext initiatorContext)
        {
            InitiatorContext = initiatorContext;
        }
    }
}
