using System.Net.Http;

namespace Morph.DataDrivers.Integrators
{
    /// <summary>A request as the retry rules see it: what was sent, and how many times.</summary>
    public sealed class IntegratorRequest
    {
        internal IntegratorRequest(HttpMethod method, IntegratorContext context, IntegratorCommandObject command, int attempt)
        {
            Method = method;
            Context = context;
            Command = command;
            Attempt = attempt;
        }

        public HttpMethod Method { get; }

        public IntegratorContext Context { get; }

        /// <summary>The body sent; null for a request without one.</summary>
        public IntegratorCommandObject Command { get; }

        /// <summary>1 for the first send.</summary>
        public int Attempt { get; }

        public string Uri => Context.BuildUri(Command);

        /// <summary>A request without a body can always be sent again; one with a body only when the body allows it.</summary>
        public bool CanRetry => Command == null || Command.CanRetry;
    }
}
