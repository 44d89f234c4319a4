using System;

namespace Morph.Server.FSLogic.Models.Exceptions
{
    /// <summary>The task an endpoint is to start cannot be found (nor its project resolved).</summary>
    [Serializable]
    public sealed class WrongReactiveTaskException : Exception
    {
        public WrongReactiveTaskException(string message)
            : base(message)
        {
        }
    }

    /// <summary>The space or task an endpoint is to start is missing from the request or the server.</summary>
    [Serializable]
    public sealed class MissingSpaceReactiveTaskException : Exception
    {
        public MissingSpaceReactiveTaskException(string message)
            : base(message)
        {
        }
    }
}
