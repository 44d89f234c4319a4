using System;

namespace Morph.Engine
{
    /// <summary>
    /// Raised when a run is stopped by force (a forced failure of the session) rather than by a
    /// plain cancellation; the run's steps treat it like an OperationCanceledException.
    /// </summary>
    [Serializable]
    public class ForcedCancellationException : Exception
    {
        public ForcedCancellationException(string message) : base(message)
        {
        }
    }
}
